/*
 * Holds one boid ship's state: its flock and team, its movement tuning, its spawn position and
 * heading, and its hit points. Speed, thrust and turn rate each start from a fixed base and are
 * scaled by their own random factor between 0.95 and 1.05. As a result, ships created together
 * don't all move identically.
 */
using Meve.Randomizing;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using UnityEngine;

namespace Slipways.Boids
{
    [SpawnsView(typeof(VBoidShip))]
    public class BoidShip: Model
    {
        public Flock Flock { get; }
        public Boids.Teams.Team Team { get; }
        
        public float RotationSpeed { get; } = 250;
        public float MaxSpeed { get; } = 6f;
        public float EngineThrust { get; } = 12;
        public Vector3 InitialPosition { get; }
        public Vector3 InitialHeading { get; }

        public float MaxHP { get; } = 4;
        public float HP { get; private set; }

        public BoidShip(Flock flock, Boids.Teams.Team team, Vector3 initialPosition, Vector3 heading)
        {
            Flock = flock;
            Team = team;
            InitialPosition = initialPosition;
            InitialHeading = heading;
            EngineThrust *= Randomness.Float(0.95f, 1.05f);
            MaxSpeed *= Randomness.Float(0.95f, 1.05f);
            RotationSpeed *= Randomness.Float(0.95f, 1.05f);

            HP = MaxHP;
        }

        public bool IsDead => HP <= 0;

        /// <summary>
        /// HP is clamped at zero, so IsDead turns true once total damage reaches MaxHP (4), and any
        /// excess damage is not kept.
        /// </summary>
        public void TakeDamage(float amount)
        {
            HP -= amount;
            if (HP < 0)
                HP = 0;
        }
    }
}
