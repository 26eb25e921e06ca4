/*
 * Ship model for the gate closeup that holds only a spawn position. Its VGateShip view adds random
 * offsets to that position and drives all of the flight.
 */
using Slipways.Closeups.Scenes.ShipAndGate.Views;
using Meve.Worlds.Attributes;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Relations;
using UnityEngine;

namespace Slipways.Closeups.Scenes.ShipAndGate.Models
{
    [SpawnsView(typeof(VGateShip), makeHeadless: true)]
    public class GateShip : Model
    {
        public Vector3 InitialPosition { get; }

        public GateShip(Vector3 initialPosition)
        {
            InitialPosition = initialPosition;
        }
    }
}
