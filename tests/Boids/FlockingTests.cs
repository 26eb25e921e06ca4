/*
 * Checks flocking by building a small world with one flock and two teams, placing boid ships,
 * running engine frames, and then reading each ship's velocity and heading. Battle wires up the
 * services the world and ships draw on: a registry, a view system, and a view pool with no
 * templates. The flock and both teams are then added to the world. Ship adds a BoidShip to the
 * world and hands back its main view, which exposes the body, transform and tactics. Each test
 * adds all its ships and closes the flock before any frames run.
 */
using Meve.Worlds;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Slipways.Boids;
using Slipways.Boids.Teams;
using Slipways.General.ViewPools;
using UnityEngine;
using Xunit;

namespace Tests.Boids
{
    [Collection("Engine")]
    public class FlockingTests
    {
        /// <summary>
        /// Both teams get this same five-colour palette, so the tests never tell teams apart by
        /// colour.
        /// </summary>
        private static readonly Color[] s_colors = { Color.white, Color.grey, Color.black, Color.red, Color.yellow };

        private sealed class Battle
        {
            public readonly World World;
            public readonly Flock Flock;
            public readonly Team Blues, Oranges;

            public Battle()
            {
                var services = new ServiceRegistry();
                World = new World(services);
                services.Register(new GameObject("Views").AddComponent<ViewSystem>());
                var pool = new GameObject("Pool").AddComponent<ViewPool>();
                // The pool gets an empty template array rather than being left unset.
                pool.templates = new GameObject[0];
                services.Register(pool);
                Flock = World.Add(new Flock());
                Blues = World.Add(new Team(Flock, s_colors));
                Oranges = World.Add(new Team(Flock, s_colors));
            }

            /// <summary>
            /// Casts the new ship's main view to VBoidShip, which throws InvalidCastException if
            /// the main view is of any other type.
            /// </summary>
            public VBoidShip Ship(Team team, Vector3 position, Vector3 heading) =>
                (VBoidShip)World.Add(new BoidShip(Flock, team, position, heading)).MainView;
        }

        [Fact]
        public void ShipsTooCloseTogetherTurnAndThrustAwayFromEachOther()
        {
            var battle = new Battle();
            // Two ships on the same team sit one unit apart, both facing up, so only their spacing
            // gives them a reason to move sideways.
            var left = battle.Ship(battle.Blues, new Vector3(0f, 0f, 0f), Vector3.up);
            var right = battle.Ship(battle.Blues, new Vector3(1f, 0f, 0f), Vector3.up);
            battle.Flock.Close();

            EngineHost.RunFrames(40);

            // Left starts at x = 0 and right at x = 1, so moving apart means left's x velocity
            // goes negative and right's goes positive.
            Assert.True(left.RigidBody.velocity.x < -0.1f);
            Assert.True(right.RigidBody.velocity.x > 0.1f);
            // The bodies move apart as they thrust, so the turn eases off as they leave each other's
            // range, sooner or later with each ship's randomized rotation speed.
            Assert.True(Vector3.Dot(left.Transform.forward, Vector3.left) > 0.7f);
            Assert.True(Vector3.Dot(right.Transform.forward, Vector3.right) > 0.7f);
        }

        [Fact]
        public void AShipWithAnEnemyInRangeChasesIt()
        {
            var battle = new Battle();
            // The ships are on opposite teams, 10 units apart vertically, and both face right, so
            // any upward or downward motion comes from them reacting to each other.
            var blue = battle.Ship(battle.Blues, new Vector3(0f, 0f, 0f), Vector3.right);
            var orange = battle.Ship(battle.Oranges, new Vector3(0f, 10f, 0f), Vector3.right);
            battle.Flock.Close();

            EngineHost.RunFrames(40);

            Assert.Same(orange, blue.tactics.targetedEnemy);
            // Orange also moves down toward blue, so each side chases the other.
            Assert.True(blue.RigidBody.velocity.y > 0.1f);
            Assert.True(orange.RigidBody.velocity.y < -0.1f);
            // A dot product above 0.8 means blue has turned to within about 37 degrees of straight
            // up, toward orange.
            Assert.True(Vector3.Dot(blue.Transform.forward, Vector3.up) > 0.8f);
        }
    }
}
