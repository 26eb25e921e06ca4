/*
 * Shows a probe while the player drags it into position and turns drag input into calls on the
 * model. Mounting builds a scan ring and disc, a hologram on the probe model, a planning ray, a
 * looping sound that starts silent and an info view. After that the view refreshes on every model
 * change. Dragging moves the model and ending the drag scans. A different mouse button, Escape, or
 * a drag cancellation from elsewhere cancels the probe, and discarding the view also cancels its
 * drag.
 */
namespace Slipways.Main.Things.Probes.Views;

using Connections.Views;
using Slipways.General;
using Slipways.General.Animations;
using Slipways.General.Audio;
using Commands.Views;
using DG.Tweening;
using Meve.Async;
using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.UI.Sources;
using Meve.Worlds.Views;
using Rendering.Holograms;
using Rendering.Meshes;
using UnityEngine;

/// <summary>
/// Displays a probe in the process of being positioned.
/// </summary>
public class VPlannedProbe : View<PlannedProbe>, IUIAware, IGlobalKeyHandler
{
    public Transform probeModel;
    public Material hologramMaterial;
    public Material scanDiscMaterial;
    public Material scanRingMaterial;
    public Color invalidColor = new Color(0.5f, 0.1f, 0.1f);

    private CameraService _cameraSrv;
    private Transform[] _scanningTransforms;
    private Hologramizer _hologram;
    private HVPlanningRay _ray;
    private PlayingSound _sound; 
    
    protected override void OnMount()
    {
        _cameraSrv = Services.Get<CameraService>();
        _scanningTransforms = GenerateDisc();     
        _hologram = SetupHologram();
        _ray = ViewSystem.SpawnHeadless<HVPlanningRay>().Setup(this, rayWidth: 0.04f);
        _sound = G.Audio.Play(SoundRequest.For(SoundCue.ProbeDragging).DieWith(this).Loop().EmitFrom(probeModel).Linger(0.3f));
        // The loop starts at zero volume, and the first UpdateView fades it in.
        _sound.SetFade(0f);
        
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
        // make sure to cancel the drag if the model ever goes away on its own
        World.Only<Dragging>().ListenTo(Dragging.Events.DragCancelled, () => Target.Cancel(), this);
        
        CreateInfo();
        UpdateView();
        AnimateIn();
    }

    public static readonly int ColorProp = Shader.PropertyToID("_Color");

    protected override Pollable OnDiscard()
    {
        // Ends any drag still routed to this view, and returning null removes the view without an
        // animation.
        World.Only<Dragging>().CancelDrag(this);
        return null;
    }

    private Hologramizer SetupHologram()
    {
        var h = new Hologramizer(hologramMaterial);
        h.Apply(probeModel);
        return h;
    }

    private Transform[] GenerateDisc()
    {
        // Both meshes are built at unit radius, so scaling them by VisibleRadius gives the scan
        // area. The disc stops at 0.98 to leave a gap under the 0.99–1 outline.
        var ring = MeshGeneration.CreateGameObjectForRendering(
            MeshGeneration.GenerateRing(
                MeshGeneration.BorrowMesh("Ring", this),
                0.99f, 1f,
                0.1f / Target.BaseScanRadius,
                72, generateUV: true
            ), scanRingMaterial, transform);
        var disc = MeshGeneration.CreateGameObjectForRendering(
            MeshGeneration.GenerateRing(
                MeshGeneration.BorrowMesh("Disc", this),
                0f, 0.98f,
                0.1f  / Target.BaseScanRadius,
                vRepeats: 1f, generateUV: true
            ), scanDiscMaterial, transform);
        return new[] { ring.transform, disc.transform };
    }
    
    private void CreateInfo()
    {
        ViewSystem
            .SpawnView<VPlannedInfo>(Target)
            .Stick(probeModel.transform, 0.7f);
    }

    private void AnimateIn()
    {
        probeModel
            .DoScaleIn(0.2f)
            .SetEase(Tweening.OutOvershoot(0.3f));
    }
    
    private void UpdateView()
    {
        // The probe faces away from its source node, or away from the origin when there is none,
        // and is tilted back by 20 degrees.
        var lookDir = Target.Position - (Target.SourceNode?.Position ?? Vector3.zero);
        transform.localPosition = Target.Position;
        probeModel.localRotation = 
            Quaternions.SafeLook(lookDir, Vector3.back)
            *
            Quaternion.Euler(-20f, 0, 0);
        
        var valid = Target.OperationValid();
        _ray.Reconfigure(Target.SourceNode?.NodeView.Center ?? Vector3.zero, Target.Position, Target.SourceNode != null, valid);
        
        foreach (var scanningTransform in _scanningTransforms)
        {
            // An invalid placement hides the scan area by scaling it to zero.
            scanningTransform.localScale = Target.VisibleRadius * (valid ? Vector3.one : Vector3.zero);
            // The spin angle is 45 degrees per second of game time, taken whenever UpdateView
            // runs.
            scanningTransform.localRotation = Quaternion.Euler(0f, 0f, Time.time * 45f);
        }

        if (valid) _hologram.RestoreColor();
        else       _hologram.SetColor(invalidColor);
        // The dragging sound drops to 20% volume while the placement is invalid.
        _sound.FadeTo(valid ? 1f : 0.2f, 0.3f);
    }

    public UIResult Handle(UIEvent evt)
    {
        if (evt is UIEDrag d)
        {
            // The probe is lifted 0.4 units above the pointer. An end-drag also passes the UIEDrag
            // test, so the final position is set before Scan runs.
            Target.MoveTo(_cameraSrv.WorldPositionFromScreenAtZ(d.Position) + Vector3.up * 0.4f);
            if (evt is UIEEndDrag)
                Target.Scan();
            
            return UIResult.Handled;
        }

        // Other events matter only while a drag with a known button is active.
        if (World.Only<Dragging>().Current?.Button is not { } btn)
            return UIResult.Ignored;
        
        if (evt is UIEMouseDown { Button: var mbtn } && mbtn != btn 
                                       || evt is UIEKeyDown { Key: KeyCode.Escape })
        {
            // remove ourselves if we've been aborted
            World.Only<Dragging>().CancelDrag(this);
            return UIResult.Handled;
        }
        
        return UIResult.Ignored;
    }
}
