/*
 * Shows a billboarded quad whose shader warp strength tweens from 0 up to warpStrength when the
 * chrome mounts and back to 0 when it is discarded. It ignores the script dictionary entirely. Its
 * only state is the material property block, which both tweens share.
 */
using System.Collections.Generic;
using DG.Tweening;
using Meve;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Billboards;
using UnityEngine;

namespace Slipways.Main.Things.Nodes.Views.Chromes {

[UsesPrefab("Chrome/VSpacetimeWarping")]
public class VSpacetimeWarping: View<INode>, IChromeView {

    public MeshRenderer quadRenderer;
    public Transform quad;
    public float warpStrength = 0.05f;
    
    /// <summary>
    /// The property ID is looked up once and reused by both tweens.
    /// </summary>
    static readonly int WarpStrengthP = Shader.PropertyToID("_WarpingStrength");

    MaterialPropertyBlock _props;
        
    public override Transform DetermineHost() => Target.NodeView.transform;

    protected override void OnMount() {
        Services.Get<BillboardingService>().Register(quad, this);
        _props = new MaterialPropertyBlock();
        AnimateIn();
    }

    /// <summary>
    /// Discard waits on the fade-out tween, so the view remains until the warp reaches zero.
    /// </summary>
    protected override Meve.Async.Pollable OnDiscard() =>
        Tweening.WaitFor(AnimateOut());

    public void InitializeChromeFrom(IDictionary<object, object> dict) {
    }
        
    public void UpdateChromeFrom(IDictionary<object, object> dict) {
    }

    public ChromeDisplay DisplayProperties => ChromeDisplay.NothingSpecial;

    void AnimateIn() {
        // Resets the block to zero first so the fade-in starts from no warp; both tweens use the
        // same 0.2 duration.
        _props.SetFloat(WarpStrengthP, 0);
        quadRenderer.DoPropertyBlock(_props, WarpStrengthP, warpStrength, 0.2f);
    }

    Tween AnimateOut() {
        return quadRenderer.DoPropertyBlock(
            _props, WarpStrengthP, 0, 0.2f);
    }

}
}
