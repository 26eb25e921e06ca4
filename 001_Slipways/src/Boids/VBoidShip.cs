/*
 * Unity view of one boid ship. On initialise it places itself at the model's initial position and
 * heading, registers with the flock (taking its Index) and with its team, and caches the rigidbody
 * and transform the flock reads each step. Flock then drives it through ThrustEngine, Aim, tactics
 * and Weapon. Discarding hides the hull and plays an explosion over 24 frames before reporting
 * done through a Pollable.
 */
namespace Slipways.Boids {

using Slipways.Boids.Projectiles;
using Meve.Async;
using Meve.Randomizing;
using NaughtyAttributes;
using UnityEngine;
using Meve.Worlds.Views;
using General.ViewPools;
using Teams;
using Weapons;
using Tactics;

public class VBoidShip : View<BoidShip>
{
    [ReorderableList]
    public MeshRenderer[] exhaustRenderers;

    public Transform gunPosition;

    public Transform shipBody;

    public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    public IWeapon Weapon { get; } = new PulseLaser();

    public ViewPool ViewPool { get; private set; }

    public Rigidbody RigidBody { get; private set; }
    public Transform Transform { get; private set; }
    public Team Team { get; private set; }
    public int TeamIndex { get; private set; }
    public Vector3 Aim { get; set; }

    [System.NonSerialized]
    public TacticalData tactics;

    public int Index { get; set; }

    float _shownPower;
    MaterialPropertyBlock _materialProps;

    protected override void OnInitialize()
    {
        ViewPool = Services.Get<ViewPool>();
        RigidBody = GetComponent<Rigidbody>();
        Weapon.Initialize(Services);
        _materialProps = new MaterialPropertyBlock();

        Transform = transform;
        Transform.position = Target.InitialPosition;
        Transform.rotation = FacingFromHeading(Target.InitialHeading);
        Transform.localScale = Vector3.one * 0.6f;

        // Registration must come before Flock.Close, which copies the ship list.
        Index = Target.Flock.Add(this);
        Target.Team.Add(this);
        Team = Target.Team;
        TeamIndex = Team.Index;
    }

    protected override Pollable OnDiscard()
    {
        var pollable = new Pollable();
        StartCoroutine(BlowUp(pollable));
        return pollable;
    }

    System.Collections.IEnumerator BlowUp(Pollable pollable)
    {
        shipBody.gameObject.SetActive(false);
        var pool = Services.Get<ViewPool>();
        // Every third frame of 24 (i = 0, 3, …, 21) spawns one gas explosion and two debris
        // pieces, giving 8 explosions and 16 debris.
        for (int i = 0; i < 24; ++i) {

            if (i % 3 == 0) // debris, 8x2
            {
                // explosion of gas
                var pos = Transform.position + UnityEngine.Random.insideUnitSphere * 0.75f;
                var size = Randomness.Float(3.5f, 5);
                var lifetime = Randomness.Float(1.4f, 2.2f);
                var explosion = pool.Loan<DVShipExplosion>();
                explosion.Setup(pos, Team.ExplosionColor, size, lifetime);

                // both a core (from the ship model) and a husk part
                Services.Get<ViewPool>().Loan<DVDebris>().Setup(this, SelectRandomPart(shipBody), gameObject.transform.position, true);
                Services.Get<ViewPool>().Loan<DVDebris>().Setup(this, SelectRandomPart(shipBody), gameObject.transform.position, false);
            }

            yield return null;
        }

        // Marked done only after the last frame, so whatever waits on the Pollable sees the whole
        // effect finish.
        pollable.MarkDone();
    }

    Transform SelectRandomPart(Transform body)
    {
        var idx = Randomness.Int(0, body.childCount);
        return body.GetChild(idx);
    }

    public void ThrustEngine(Vector3 direction, float power)
    {
        // Eases the exhaust glow toward the requested power; held at power p it settles near 0.46
        // p, and at power 0 it shrinks by a factor of 0.828 per call.
        _shownPower = Mathf.Lerp(_shownPower, power * 1.1f, 0.08f) * 0.9f;
        _materialProps.SetFloat("_AlphaFactor", _shownPower);
        foreach (var exhaustRenderer in exhaustRenderers) {
            exhaustRenderer.SetPropertyBlock(_materialProps);
        }

        if (power > 0) {
            // Force falls off linearly with speed already along direction: full EngineThrust at
            // rest or when moving against it, and none at MaxSpeed. The length of direction, at
            // most 1 from Flock, also scales the force.
            var speedInMovingDir = Mathf.Clamp01(Vector3.Dot(RigidBody.velocity.normalized, direction)) * RigidBody.velocity.magnitude;
            var speedFactor = 1 - speedInMovingDir / Target.MaxSpeed;
            RigidBody.AddForce(direction * power * speedFactor * Target.EngineThrust, ForceMode.Force);
        }
    }

    /// <summary>
    /// Builds an up vector perpendicular to heading by crossing it with a copy turned 90 degrees in
    /// the XY plane, then looks along heading with that up.
    /// </summary>
    public static Quaternion FacingFromHeading(Vector3 heading)
    {
        var temp = new Vector3(heading.y, -heading.x, heading.z);
        var up = Vector3.Cross(heading, temp);
        return Quaternion.LookRotation(heading, up);
    }
}
}
