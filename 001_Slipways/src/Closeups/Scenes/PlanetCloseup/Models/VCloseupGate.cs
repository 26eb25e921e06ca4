/*
 * Gate view that turns its ray visual toward the camera every frame, forwards Punch events to the
 * visuals, and loops the slipgate sound at CloseupSoundBalance's per-gate volume.
 */
using Meve.BuiltinServices;
using Meve.Worlds.Views;
using Slipways.Closeups.Gates;
using Slipways.General.Animations;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.Closeups.Scenes.PlanetCloseup.Models;

public class VCloseupGate : View<IConnectionCloseup>
{
    public DVSlipgateCloseup visuals;

    protected override void OnInitialize()
    {
        Target.SetupView(this);

        visuals.Setup();
        Realign();

        AnimationEvents.Animate(this, "Punch", Punch);

        // Falls back to silence when the world has no CloseupSoundBalance.
        float volume = World.Any<CloseupSoundBalance>()?.IndividualSlipgateVolume ?? 0;
        
        SoundCue.SlipgateBG.Trigger()
            .Volume(volume)
            .Loop()
            .EmitFrom(transform)
            .DieWith(this)
            .Play();
    }

    private void Realign()
    {
        Transform ourTransform = visuals.ray.transform;
        Camera    camera       = Services.Get<CameraService>().Camera;

        Vector3 ourWorldForward     = ourTransform.forward;
        Vector3 cameraWorldBackward = -camera.transform.forward;
        
        // Keeps the ray's current forward and passes the camera's backward vector as the up hint.
        ourTransform.rotation = Meve.Utilities.Quaternions.SafeLook(
            ourWorldForward, cameraWorldBackward);
    }

    private void Punch()
    {
        visuals.Punch();
    }

    private void Update() => Realign();
}
