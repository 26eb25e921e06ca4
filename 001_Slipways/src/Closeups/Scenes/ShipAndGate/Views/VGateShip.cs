/*
 * Flies one ship into the gate. On initialize it jitters the spawn point, gives the ship a random
 * unit velocity kick, and builds a route through two waypoints on the gate's forward axis. Each
 * physics step it follows the route, turning at a capped rate and thrusting under a speed limit.
 * It then applies the gate's influence: turning the ship into the tunnel, stretching the visuals,
 * pulling the ship through, and triggering one punch when the ship reaches the gate.
 */
using System.Collections.Generic;
using Slipways.Closeups.Guiding;
using Slipways.Closeups.Scenes.ShipAndGate.Models;
using Meve.Randomizing;
using Meve.Utilities;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Closeups.Scenes.ShipAndGate.Views
{
    public class VGateShip : View<GateShip>
    {
        public DVStretchingShip visuals;

        public float rotationPerSecond = 480f;
        public float thrustPower = 1f;
        public float speedLimit = 1f;

        private Quaternion _orientation = Quaternion.identity;

        private Rigidbody _rigidbody;
        private IShipGuide _route;

        public bool WasPunched => _punched;
        private bool _punched = false;
        
        protected override void OnInitialize()
        {
            // Offsets the spawn by up to 4 units up or down, and by anywhere from 1 unit forward
            // to 4 units back.
            transform.localPosition = Target.InitialPosition
                                      + Vector3.up * Randomness.Float(-4f, 4f)
                                      + Vector3.back * Randomness.Float(-1f, 4f);

            _rigidbody = GetComponent<Rigidbody>();
            _route = new SegmentedGuide(GenerateWaypoints());  
            
            var dir = Random.insideUnitSphere.normalized;
            // VelocityChange ignores mass, so every ship starts at speed 1 in a random direction.
            _rigidbody.AddForce(dir, ForceMode.VelocityChange);
            transform.rotation = Quaternions.SafeLook(dir, Vector3.forward);
        }

        private IEnumerable<IShipGuide> GenerateWaypoints()
        {
            const float gateDist = 1.5f;

            var gate = World.Only<Gate>().MainView.transform;
            // With gateDist 1.5 the loop yields two waypoints, at 1.5 and 0 units along the gate's
            // forward axis. After that pos drops to -1.5 and the loop stops.
            for (float pos = gateDist; pos >= 0f; pos -= gateDist)
            {
                var waypoint = gate.TransformPoint(Vector3.forward * pos);
                yield return new WaypointGuide(waypoint, 0.2f, speedLimit, 0.4f);
            }
        }

        private void FixedUpdate()
        {
            var guidance = _route.Update(_rigidbody, 1f);
            
            RotateTowardsTarget(guidance.idealOrientation);
            ApplyThrustIfPossible(guidance.idealThrust);
            ApplyGateEffects();
        }

        private void RotateTowardsTarget(Quaternion towards)
        {
            // The target orientation is eased 25% per step, and the actual turn is then capped: at
            // 480 degrees per second and a 0.02 s step, the ship turns at most 9.6 degrees.
            _orientation = Quaternion.Slerp(_orientation, towards, 0.25f);
            
            var travelledDegrees = rotationPerSecond * Time.fixedDeltaTime;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, _orientation, travelledDegrees);
        }

        private void ApplyThrustIfPossible(Vector3 thrust)
        {
            if (thrust.magnitude <= 0f) return;

            var direction = thrust.normalized;
            var wish = thrust.magnitude;

            // 1 when not moving along the thrust, 0 at speedLimit along it, negative beyond that,
            // and above 1 when moving against it. With speedLimit 1, velocity 0.5 along the thrust
            // and wish 2, the force is scaled by 0.5. A negative value pushes the ship backward,
            // which brakes it.
            var oppositeness = 1f - Vector3.Dot(_rigidbody.velocity, direction) / speedLimit;
            var allowedness = Mathf.Min(wish, oppositeness);

            _rigidbody.AddForce(thrustPower * allowedness * direction);
        }

        private void ApplyGateEffects()
        {
            var gate = World.Only<Gate>().MainView.transform;
            var localPos = gate.InverseTransformPoint(_rigidbody.position);
            // alpha is 0 at 1.5 units or more in front of the gate, 1 at the gate plane, and above
            // 1 past it.
            var dist = Mathf.Max(0f, 1.5f - localPos.z);
            var alpha = dist / 1.5f;

            var gateDist = gate.TransformDirection(Vector3.back);
            var tunnelDirection = Quaternions.SafeLook(gateDist, Vector3.back + Vector3.up);
            // The ship is fully turned into the tunnel at 0.25 units from the gate, with no effect
            // at 2.75 units and beyond.
            var tunnelness = Mathf.Clamp01(Mathf.InverseLerp(2.75f, 0.25f, localPos.z));
            transform.rotation = Quaternion.Slerp(transform.rotation, tunnelDirection,
                tunnelness);

            // Exhaust is shown at full size 2 units out or more and shrinks to nothing at 1 unit.
            var stretchinessAlpha = Mathf.Clamp01(Mathf.InverseLerp(1f, 2f, localPos.z));
            visuals.shownThrust = stretchinessAlpha;

            // The pull toward and through the gate grows with the fourth root of alpha: alpha 0.5
            // gives about 0.84 times 3, roughly 2.5.
            _rigidbody.AddForce(gateDist * Mathf.Pow(alpha, 0.25f) * 3f);
            
            // Stretch is 0 at 1.5 units out and 4 at the gate plane. At alpha 0.5 it is about
            // 1.41.
            visuals.stretch = Mathf.Pow(alpha, 1.5f) * 4f;

            // The flag makes the punch and its impulse happen once per ship. The scene also reads
            // it to drop the ship from the engine volume.
            if (!_punched && localPos.z <= 0.15f)
            {
                World.Only<Gate>().Punch();
                _rigidbody.AddForce(gateDist * 1f, ForceMode.Impulse);
                _punched = true;
            }
        }
    }
}
