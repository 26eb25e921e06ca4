/*
 * Builds a two-team boid skirmish world. One shared Flock is created first, because every Team and
 * BoidShip takes it in its constructor. Two groups of 45 ships are then placed in wedge formations
 * on opposite sides of the origin. The flock is closed only after all ships are added, and a
 * camera built on that flock is added last. Each frame, the P key toggles a pause that keeps
 * putting every ship's rigid body to sleep.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.BuiltinServices;
using Meve.Extensions;
using Meve.Worlds.Models;
using Meve.Worlds.Scenes;
using Meve.Worlds.UI;
using Slipways.Boids.Cameras;
using Slipways.Boids.Teams;
using UnityEngine;

namespace Slipways.Boids
{
    public class BoidScene: SimpleSceneRoot
    {
        public static readonly Color[] BlueTeamColors = {
            new(0.7f, 0.85f, 1), new(0.3f, 0.4f, 0.7f), new(0.1f, 0.1f, 0.5f), new(0.4f, 0.5f, 1f), new(0.4f, 0.5f, 1f)
        };
        public static readonly Color[] OrangeTeamColors = {
            new(1f, 0.7f, 0.5f), new(0.7f, 0.3f, 0.2f), new(0.5f, 0.1f, 0.1f), new(1f, 0.4f, 0.3f), new(1f, 0.4f, 0.3f)
        };
        
        Flock _flock;

        Team _blues, _oranges;

        /// <summary>
        /// Toggled by P in OnEndFrame; while true, ship physics is held asleep.
        /// </summary>
        bool _physicsPaused = false;
        
        protected override IEnumerable<IModel> OnMakeNewWorld()
        {
            _flock = World.Add(new Flock());

            var initialShipPositions = ShipPositions(45, new(-15, -25, 0), 7);
            var initialShipPositions2 = ShipPositions(45, new(15, 25, 0), 7);
            
            _blues = CreateTeam(BlueTeamColors, initialShipPositions);
            _oranges = CreateTeam(OrangeTeamColors, initialShipPositions2);
            
            _flock.Close();
            World.Add(new ActionCamera(_flock));
            
            yield break;
        }

        private Team CreateTeam(Color[] colors, IEnumerable<Vector3> shipPositions)
        {
            var team = World.Add(new Team(_flock, colors));
            foreach (var position in shipPositions)
            {
                World.Add(new BoidShip(_flock, team, position, Vector3.forward));
            }

            return team;
        }

        /// <summary>
        /// Yields count points in growing square ranks: rank r holds r*r points, so 45 ships fill
        /// ranks 1 to 4 (30 points) and the first 15 of rank 5's 25. LookRotation(-point) turns
        /// local z toward the origin, and nz = -rank/2 moves each later rank further back from it.
        /// Columns are spaced twice as wide as rows, and each row's depth is tilted by ny*0.5. For
        /// example, rank 2 at x=0, y=0 gives nx=-0.5, ny=0.5, nz=-1, so the local offset is (-1,
        /// 0.5, -0.75) times distances, which is 7 here.
        /// </summary>
        IEnumerable<Vector3> ShipPositions(int count, Vector3 point, float distances)
        {
            int rank = 1;
            var rot = Quaternion.LookRotation(-point, Vector3.back);
            while (count > 0)
            {
                for (int y = 0; y < rank; y++)
                {
                    for (int x = 0; x < rank; x++)
                    {
                        var nx = x - (rank - 1) * 0.5f;
                        var ny = -y + (rank - 1) * 0.5f;
                        var nz = -rank * 0.5f;
                        
                        yield return point + rot * new Vector3(nx * 2, ny, nz + ny * 0.5f) * distances;
                        if (--count == 0) yield break;
                    }
                }

                rank++;
            }
        }
        
        protected override void OnEndFrame()
        {
            if (Input.GetKeyDown(KeyCode.P))
            {
                _physicsPaused = !_physicsPaused;
            }

            // Sleep is called again every frame for as long as the flag is set, not just once when
            // P is pressed.
            if (_physicsPaused)
                World.All<BoidShip>().Select(bs => (VBoidShip)bs.MainView).ForEach(v => {
                    v.RigidBody.Sleep();
                });
        }

        protected override UISystem SetupUI()
        {
            var ui = new UISystem();
            
            Services.Get<PNGRecordingService>().RegisterKeyHandler(ui);
            return ui;
        }
    }
}
