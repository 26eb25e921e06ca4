/*
 * Trigger handler on the gate's view that makes the gate grab any ship whose collider enters it.
 * Colliders without a VGateShip are ignored.
 */
using Meve.Worlds.Models;
using Meve.Worlds.Events;
using Meve.Worlds.Views;
using Slipways.Closeups.Scenes.ShipAndGate.Models;
using UnityEngine;


namespace Slipways.Closeups.Scenes.ShipAndGate.Views
{
    public class VCGateGrabber : ViewComponent<Gate>
    {
        private void OnTriggerEnter(Collider collider)
        {
            var shipView = collider.GetComponent<VGateShip>();
            if (shipView == null) return;

            var ship = shipView.Target;
            Target.Grab(ship);
        }
    }
}
