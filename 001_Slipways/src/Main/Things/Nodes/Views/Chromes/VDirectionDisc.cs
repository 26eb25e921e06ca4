/*
 * Draws a ring around a node that swings back and forth about a scripted direction, and also
 * defines a chrome that shows a node's influences. The direction disc builds its ring mesh when
 * first configured. It reads direction, width and an optional swing strength from a script
 * dictionary, and each frame it moves its angle, gap and highlight toward their targets through a
 * material property block. The influences chrome rebuilds a VNodeInfluences subview on every
 * configuration and discards it along with itself.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Meve;
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Billboards;
using Slipways.General.Maths;
using Slipways.Main.GameActions;
using Slipways.Main.Scripts;
using UnityEngine;
using Time = UnityEngine.Time;

namespace Slipways.Main.Things.Nodes.Views.Chromes {

[UsesPrefab("Chrome/VDirectionDisc")]
public class VDirectionDisc: View<INode>, IChromeView {

    public Material ringMaterial;
    public float trackingSpeed = 1;
        
    Transform _ring;
    MeshRenderer _ringRenderer;
    MaterialPropertyBlock _props;
    float _gap, _highlight;
    float _centerAngle;
    float _angle;
    float _width;
    float _swingStrength;
    float _swingExtent;
    float _gapWidth;

    public float DisplayedAngle => _angle;

    public override Transform DetermineHost() => Target.NodeView.transform;
        
    /// <summary>
    /// Must run before Update, which uses _ring and _props. The gap starts at -0.1 and the
    /// highlight at 7, so both animate toward their targets.
    /// </summary>
    public void InitializeChromeFrom(IDictionary<object, object> dict) {
        var golem = Rendering.Meshes.MeshGeneration.CreateGameObjectForRendering(
            World.Only<Rendering.Meshes.CommonMeshes>().NormalizedFullRing, 
            ringMaterial, transform);
        _ringRenderer = golem.GetComponent<MeshRenderer>(); 
        _ring = golem.transform;
        _ring.localScale = Vector3.one * 0.7f;
        _gap = -0.1f;
        _highlight = 7;
        _props = new MaterialPropertyBlock();
        UpdateChromeFrom(dict);
    }

    public void UpdateChromeFrom(IDictionary<object, object> dict) {
        _centerAngle = ScriptHelpers.ToFloat(dict["direction"]);
        _width = ScriptHelpers.ToFloat(dict["width"]);
        _swingStrength = ScriptHelpers.ToFloat(dict.ContainsKey("swing") ? dict["swing"] : 1f);
        // The swing extent is half the width minus 8, scaled by swing. Example: width 90 and swing
        // 1 give 45 - 8 = 37, so the ideal angle ranges from center - 37 to center + 37.
        _swingExtent = _width * 0.5f - 8f;
        _swingExtent *= _swingStrength;
        // The gap width lerps from width/720 at swing 0 to 0.11 at swing 1 and is subtracted from
        // 0.5. Example: width 90 and swing 0 give 0.5 - 0.125 = 0.375.
        _gapWidth = 0.5f - Mathf.Lerp(_width / 720f, 0.11f, _swingStrength);
    }

    public ChromeDisplay DisplayProperties => ChromeDisplay.NothingSpecial;

    void Update() {
        // The ideal angle follows a sine of game time, so trackingSpeed sets how fast it
        // oscillates; DtLerp then moves the displayed angle toward it.
        var idealAngle = _centerAngle + 
                         Mathf.Sin(Time.time * trackingSpeed) * _swingExtent;
        _angle = _angle.DtLerp(idealAngle, 0.8f);
        _ring.localRotation = Quaternion.Euler(0, 0, _angle);
        _gap = _gap.DtLerp(_gapWidth, 0.95f);
        _highlight = _highlight.DtLerp(1.25f, 0.96f);
        _props.SetFloat("_AngularGap", _gap);
        _props.SetFloat("_Highlight", _highlight);
        _ringRenderer.SetPropertyBlock(_props);
    }

}

[NoPrefab]
public class VInfluencesChrome: View<Node>, IChromeView {
    
    VNodeInfluences _subview;
        
    /// <summary>
    /// Discards the subview without waiting and returns null as the pollable.
    /// </summary>
    protected override Meve.Async.Pollable OnDiscard()
    {
        _subview?.Discard();
        return null;
    }

    public void InitializeChromeFrom(IDictionary<object, object> dict) {
        RecreateInfluenceView(dict);
    }

    public void UpdateChromeFrom(IDictionary<object, object> dict) {
        RecreateInfluenceView(dict);
    }

    public ChromeDisplay DisplayProperties => ChromeDisplay.NothingSpecial;

    /// <summary>
    /// Each configuration replaces the subview instead of updating it. The influences entry must be
    /// a list, and entries that are not NodeInfluence are dropped.
    /// </summary>
    void RecreateInfluenceView(IDictionary<object, object> dict) {
        if (_subview != null) {
            _subview.Discard();
            _subview = null;
        }
        var influences = 
            ((IList) dict["influences"]).OfType<NodeInfluence>().ToList();
        _subview = Services.Get<ViewSystem>()
            .SpawnView<VNodeInfluences>(Target);
        _subview.Show(influences);
    }
        
}

}
