/*
 * Checks a waypoint guide by flying a bare rigidbody through a hand-written step loop. The tests
 * confirm that the ship arrives within the given distance, and that the first thrust from the
 * origin points at the waypoint.
 */
using Slipways.Closeups.Guiding;
using UnityEngine;
using Xunit;

namespace Tests.Closeups
{
    public class GuidingTests
    {
        /// <summary>
        /// Steps the ship the way a guided ship's physics step does: the guide's thrust as a force,
        /// then the body moves by its velocity (the engine's integration).
        /// </summary>
        private static ShipGuidance Fly(IShipGuide guide, Rigidbody ship, int maxSteps)
        {
            var guidance = default(ShipGuidance);
            // The loop ends at maxSteps or as soon as the guide reports done. With maxSteps at 0
            // it returns a default guidance.
            for (int step = 0; step < maxSteps && !guidance.IsDone; step++)
            {
                guidance = guide.Update(ship, 1f);
                ship.AddForce(guidance.idealThrust, ForceMode.Force);
                // The position is advanced by hand from the velocity over one fixed timestep.
                ship.position += ship.velocity * Time.fixedDeltaTime;
            }
            return guidance;
        }

        [Fact]
        public void AGuidedShipReachesItsWaypoint()
        {
            var ship = new GameObject("Ship").AddComponent<Rigidbody>();
            var waypoint = new Vector3(6f, -3f, 0f);

            // The 3000-step cap means a guide that never reports done fails the asserts rather
            // than looping forever.
            var guidance = Fly(new WaypointGuide(waypoint, 0.2f, 1.5f, 0.5f), ship, 3000);

            Assert.True(guidance.IsDone);
            // The 0.2 arrival check matches the first number passed to the guide.
            Assert.True((ship.position - waypoint).magnitude <= 0.2f);
        }

        [Fact]
        public void TheGuideThrustsTowardTheWaypointAndIsNotDoneFarFromIt()
        {
            var ship = new GameObject("Ship").AddComponent<Rigidbody>();
            var waypoint = new Vector3(0f, 8f, 0f);

            var guidance = new WaypointGuide(waypoint, 0.2f, 1.5f, 0.5f).Update(ship, 1f);

            Assert.False(guidance.IsDone);
            // The ship starts at the origin and the waypoint is straight up at (0, 8, 0). A dot
            // product above 0.99 keeps the thrust within about 8 degrees of up.
            Assert.True(Vector3.Dot(guidance.idealThrust.normalized, Vector3.up) > 0.99f);
        }
    }
}
