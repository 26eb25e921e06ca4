/*
 * Models the gate in the ship-and-gate closeup. It holds a fixed pose copied from a VGate placed
 * in the scene, records which ships it has grabbed through a many-to-one relation, and forwards a
 * "Punch" animation event to its view. SpawnInPlace needs a VGate present in the loaded scene,
 * because it reads that object's transform before destroying it. The gate also supplies the
 * closeup's game-state overrides, which select the "CloseupView" audio snapshot.
 */
using System.Collections.Generic;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Relations;
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Slipways.Main.States;
using UnityEngine;
using G = Slipways.General.G;

namespace Slipways.Closeups.Scenes.ShipAndGate.Models
{
    [SpawnsView(typeof(VGate), makeHeadless: true)]
    public class Gate : Model, IStateSource
    {
        public Vector3 Position { get; }
        public Quaternion Orientation { get; }

        /// <summary>
        /// The gate's forward axis in world space. Ships are spawned and guided along this axis.
        /// </summary>
        public Vector3 Direction => Orientation * Vector3.forward;

        public IList<GateShip> GrabbedShips => RelatedList(Relations.Grabs);

        public static class Relations
        {
            /// <summary>
            /// One gate can grab many ships, and each ship is grabbed by at most one gate. Grabs
            /// and GrabbedBy are the two directions of this single pair.
            /// </summary>
            public static readonly RelationPair<Gate, GateShip> Grabbing =
                new RelationPair<Gate, GateShip>(
                    typeof(Relations), Arity.Many, "Grabs",
                    Arity.One, "GrabbedBy"
                );

            public static readonly Relation<Gate, GateShip> Grabs = Grabbing.LeftToRight;
            public static readonly Relation<GateShip, Gate> GrabbedBy = Grabbing.RightToLeft;
        }

        public Gate(Vector3 position, Quaternion orientation)
        {
            Position = position;
            Orientation = orientation;
        }

        public static Gate SpawnInPlace()
        {
            // Needs a VGate already placed in the scene, since only its transform is read.
            var view = Object.FindObjectOfType<VGate>();
            var gate = new Gate(view.transform.position, view.transform.rotation);
            
            // Only the pose survives; the placed object is removed once it has been read.
            Object.Destroy(view.gameObject);
            return gate;
        }
        
        public void Grab(GateShip ship)
        {
            // Duplicate grabs are ignored, so a ship that triggers the grabber again keeps a
            // single entry.
            if (GrabbedShips.Contains(ship)) return;
            GrabbedShips.Add(ship);
            
            Debug.Log("Ship grabbed: " + ship.ID);
        }

        public void Punch()
        {
            General.Animations.AnimationEvents.TriggerAnimation(this, "Punch");
        }

        public GameStateOverrides DesiredGameState() => 
            GameStateOverrides.Make(10).Audio(G.Audio.FindSnapshot("CloseupView"));
    }
}
