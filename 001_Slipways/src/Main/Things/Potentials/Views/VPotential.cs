/*
 * Renders a potential as a styled sphere with a billboarded ring and drives its visual and audio
 * feedback. On mount it asks global conditions for a style, applies the matching materials, builds
 * the ring and subscribes to the model's change, highlight and reveal events. Each change
 * re-evaluates the style and reapplies position and scale. A reveal plays a rate-limited echo
 * sound. Discarding a revealed potential runs a dissolve tween and returns a Pollable that
 * completes with it.
 */
namespace Slipways.Main.Things.Potentials.Views;

using Empires.Conds;
using Slipways.General;
using Slipways.General.Audio;

using System.Linq;
using Nodes.Views;
using Slipways.General.Billboards;
using Meve.Async;
using Meve.BuiltinServices;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.UI;
using Meve.Worlds.UI.Events;
using Meve.Worlds.UI.Extensions.Drags;
using Meve.Worlds.Views;
using Planets;
using Scripts;
using Slipways.General.Timing;
using Slipways.General.UI.Tooltips;
using UnityEngine;
using DG.Tweening;
using Slipways.General.Gamepads;
using Nodes;
using Rendering.Meshes;
using SpecOps;

using System.Collections.Generic;
using System;

/// <summary>
/// View rendering a potential, which might be only a guess at what's really there.
/// </summary>
public class VPotential : View<Potential>, IViewWithRadius, ITooltipped, IUIAware, ISupportsPad
{
    private const float MinSoundSeparation = 0.15f;
    /// <summary>
    /// Shared by all instances, so reveal pings from many potentials are kept at least
    /// MinSoundSeparation apart.
    /// </summary>
    private static float s_lastSoundTime = -float.MaxValue;
    
    public Potential Potential => Target;
    
    [Serializable]
    public class PotentialStyle
    {
        public string key;
        public Material sphereMaterial;
        public Material ringMaterial;
        public float maxHighlight;
    }

    private class StyleSpec
    {
        // Style -- key
        public string Style { get; set; }
        public string Tooltip { get; set; }
        
        public static StyleSpec From(IDictionary<object, object> dict)
        {
            return ScriptHelpers.FillFieldsFromPythonDict(new StyleSpec(), dict);
        } 
    }
    
    /// <summary>
    /// Entries are looked up by the style name from DetermineStyle, so every name a provider can
    /// return needs an entry here, or First throws.
    /// </summary>
    public PotentialStyle[] styles;
    public MeshRenderer potentialRenderer;

    private StyleSpec _styleSpec;
    private PotentialStyle _style;
    private MeshRenderer _ringRenderer;
    private MaterialPropertyBlock _props;

    protected override void OnMount()
    {
        var spec = DetermineStyle();
        // _style must be set before GenerateRing, which reads its ring material.
        _style = styles.First(s => s.key == spec.Style);
        potentialRenderer.sharedMaterial = _style.sphereMaterial;
        var ring = GenerateRing();
        Services.Get<BillboardingService>().Register(ring, this);
        
        _props = new MaterialPropertyBlock();
        // The first UpdateView also fills _styleSpec, which GenerateTooltip reads.
        UpdateView();
        
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
        Target.ListenTo(Potential.Events.HighlightChanged, UpdateHighlight, this);
        Target.ListenTo(Potential.Events.Revealed, WhenRevealed, this);
        
        SetupGamepad();
    }
    
    private Transform GenerateRing()
    {
        var ringGO = MeshGeneration.CreateGameObjectForRendering(
            World.Only<CommonMeshes>().PotentialRing, _style.ringMaterial, transform);
        _ringRenderer = ringGO.GetComponent<MeshRenderer>();
        // The ring scale follows the size, for example 0.45 × 0.66 ≈ 0.30 for a Big potential.
        ringGO.transform.localScale = Vector3.one * 0.45f * Target.Size.OrbSize;
        return ringGO.transform;
    }

    private StyleSpec DetermineStyle()
    {
        var styleProviders = World.Only<GlobalConditions>().Supporting("potential_style");
        // Starts at "normal" and lets each supporting condition replace the whole spec, so the
        // last provider's result wins, including its tooltip.
        var spec = new StyleSpec { Style = "normal" };
        foreach (var pr in styleProviders)
        {
            var f = pr.GetMethod<Func<Potential, IDictionary<object, object>>>("potential_style");
            spec = StyleSpec.From(G.Scripting.RunGuarded(() => f(Target)));
        }
        return spec;
    }
    
    private void WhenRevealed()
    {
        // Example: with the last ping at 1.00 s, a reveal at 1.05 s needs a 0.10 s delay, which is
        // over half the separation, so the ping is dropped. A reveal at 1.10 s needs only 0.05 s,
        // so its ping plays at 1.15 s.
        if (Time.time - s_lastSoundTime < MinSoundSeparation)
        {
            // need to delay the scanning ping
            var delaySeconds = MinSoundSeparation - (Time.time - s_lastSoundTime);
            if (delaySeconds > MinSoundSeparation/2)
            {
                // the chance to play it is lost ;(
                return;
            }
            
            Delayed.After(delaySeconds, () => G.Audio.Play(SoundRequest.For(SoundCue.ProbeEcho)));
            // Advancing by the separation instead of setting it to now books the delayed slot, so
            // in the example the next reveal is measured from 1.15 s.
            s_lastSoundTime += MinSoundSeparation;
            return;
        }
        
        G.Audio.Play(SoundRequest.For(SoundCue.ProbeEcho));
        s_lastSoundTime = Time.time;
    }

    protected override Pollable OnDiscard()
    {
        if (!Target.WasRevealed)
        {
            // Immediately discard if not revealed.
            return null;
        }

        // A revealed potential returns a Pollable that is marked done only when the dissolve tween
        // completes.
        var dissolve = new Pollable();
        _props.SetFloat("_Dissolve", 0);
        
        
        var replacement = Target.Replacement;
        var originalScale = potentialRenderer.transform.localScale.x;
        // The default target is 30% larger than the sphere. For a planet it is the globe size plus
        // 0.1, with 0.5 assumed when there is no generation info, so a globe size of 0.4 gives
        // 0.5.
        var targetScale = originalScale * 1.3f;
        if (replacement is Planet p)
        {
            // make it a little bigger than a planet
            targetScale = (p.GenerationInfo?.globeSize ?? 0.5f) + 0.1f;
        }
        // Tweens _Dissolve from 0 to 1 over 1.3 seconds, pushes the value to both the sphere and
        // the ring, and lerps the sphere scale along with it.
        DOTween.To(
                () => _props.GetFloat("_Dissolve"), 
                v =>
                {
                    _props.SetFloat("_Dissolve", v);
                    potentialRenderer.SetPropertyBlock(_props);
                    _ringRenderer.SetPropertyBlock(_props);
                    potentialRenderer.transform.localScale = Mathf.Lerp(originalScale, targetScale, v) * Vector3.one;
                }, 1, 1.3f)
            .SetEase(Ease.OutCirc)
            .OnComplete(() => dissolve.MarkDone());

        return dissolve;
    }

    public Vector3 Center => transform.position;
    public float ObjectRadius => Target.ObjectRadius;

    private void UpdateView()
    {
        _styleSpec = DetermineStyle();
        // Materials are swapped only when the chosen style changes.
        if (_styleSpec.Style != _style.key)
        {
            _style = styles.First(s => s.key == _styleSpec.Style);
            potentialRenderer.sharedMaterial = _style.sphereMaterial;
            _ringRenderer.sharedMaterial = _style.ringMaterial;
        }
        transform.localPosition = Potential.Position;
        potentialRenderer.transform.localScale = Potential.Size.OrbSize * Vector3.one;
    }

    private void UpdateHighlight(bool highlighted)
    {
        // A tween ID per model lets a new highlight kill the running one, so quick toggles don't
        // fight over _Highlight.
        var id = Target.ID + "_highlight";
        DOTween.Kill(id);
        DOTween.To(() => _props.GetFloat("_Highlight"), 
                v =>
                {
                    _props.SetFloat("_Highlight", v);
                    // The sphere's property block is cleared while the value is zero and applied
                    // otherwise.
                    potentialRenderer.SetPropertyBlock(v > 0 ? _props : null);
                }, 
                highlighted ? _style.maxHighlight : 0, 0.3f)
            .SetId(id);
    }

    public UIResult Handle(UIEvent evt)
    {
        // Pointing is claimed so hover works. A left press with Control while special ops are
        // enabled starts a drag, and later drag events move the model to the pointer's world
        // position.
        if (evt is UIEPointTo) return UIResult.Handled;
        if (evt is UIEMouseDown { IsLeft: true } md)
        {
            if (md.Modifiers.Are(KeyModifiers.Control) 
                && World.Only<UISpecialOps>().IsEnabled)
            {
                // grab to move
                World.Only<Dragging>().InitiateDrag(this, md);
                return UIResult.Handled;
            }
        }

        if (evt is UIEDrag d)
        {
            var pos = Services.Get<CameraService>().WorldPositionFromScreenAtZ(d.Position);
            Target.Move(pos);
            return UIResult.Handled;
        }
        
        return UIResult.Ignored;
    }

    public Tooltip GenerateTooltip()
    {
        var comment = Target.Size.LTooltipComment;
        // show a quirk tooltip if there is one
        var quirkTooltip = _styleSpec.Tooltip;
        if (!string.IsNullOrEmpty(quirkTooltip))
        {
            // The quirk text from the current style spec is wrapped in asterisks and placed after
            // a small paragraph spacer.
            comment += RichText.ParagraphSpacer(0.15f) + $"*{quirkTooltip}*";
        }
        
        // might be overridden by the script
        var header = Target.Size.LTooltipHeader;
        // The script hooks receive the default header and comment and return their replacements.
        if (Target.ScriptObject?.infoPotentialTooltipHeader is {} scriptHeaderFunc) 
            header = scriptHeaderFunc.Invoke(Target, header);
        if (Target.ScriptObject?.infoPotentialTooltip is {} scriptCommentFunc) 
            comment = scriptCommentFunc.Invoke(Target, comment);
        
        return NodeViews.NodeTooltip(this, header, comment);
    }

    public PadAware PadLogic { get; private set; }

    private void SetupGamepad()
    {
        // Gamepad support here enables hover only.
        PadLogic = PadAware.Setup(this, pa =>
        {
            pa.SupportsHover();
        });        
    }
}
