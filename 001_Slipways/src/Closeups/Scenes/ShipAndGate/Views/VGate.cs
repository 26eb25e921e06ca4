/*
 * View for the gate. On initialize it prepares the slipgate visuals, copies the model's pose, and
 * subscribes to the model's "Punch" animation event. That event plays the departure sound and the
 * visual punch effect.
 */
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.Closeups.Gates;
using Slipways.Closeups.Scenes.ShipAndGate.Models;
using Slipways.General.Animations;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.Closeups.Scenes.ShipAndGate.Views
{
    public class VGate : View<Gate>
    {
        public DVSlipgateCloseup visuals;

        protected override void OnInitialize()
        {
            visuals.Setup();
            
            transform.localPosition = Target.Position;
            transform.localRotation = Target.Orientation;
            
            AnimationEvents.Animate(this, "Punch", Punch);
        }

        private void Punch()
        {
            SoundCue.SlipgateDeparture.Play();
            visuals.Punch();
        }
    }
}
