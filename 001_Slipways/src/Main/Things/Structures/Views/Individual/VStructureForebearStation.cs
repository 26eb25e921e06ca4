/*
 * Shows a forebear station as ruined, rebuilt or used up. The state is derived from the
 * structure's industry, situation and custom data. OnMount records each part's scattered pose and
 * reads the glow thickness. If startsAssembled is set, it snaps to Rebuilt without animation.
 * After that, each model change recomputes the state. When the state changes, the parts are
 * animated toward it and a sound plays on rebuild.
 */
using System.Linq;
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Animations;
using Slipways.General.Audio;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureForebearStation : View<Structure>
{
    private static readonly int ThicknessP = Shader.PropertyToID("_Thickness");

    public MeshRenderer glowLight;

    public Transform[] parts;
    public Transform lightTransform;

    public bool startsAssembled;
    /// <summary>
    /// The latch starts at Ruined, which matches the parts' scattered poses in the prefab.
    /// </summary>
    Latch<StationState> _lastState = StationState.Ruined;

    RuinPart[] _parts;
    MaterialPropertyBlock _props;
    
    float _referenceThickness;

    protected override void OnMount()
    {
        // The prefab's part poses are the ruined layout. Rebuilt is always the zero position with
        // identity rotation.
        _parts = parts.Select(p => new RuinPart
            { transform = p, originalPosition = p.localPosition, originalRotation = p.localRotation }).ToArray();

        _props = new MaterialPropertyBlock();
        // Reading .material gives this renderer its own material instance.
        _referenceThickness = glowLight.material.GetFloat(ThicknessP);
        _props.SetFloat(ThicknessP, _referenceThickness);

        if (startsAssembled)
            SnapToState(StationState.Rebuilt);
        
        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
    }

    void UpdateView()
    {
        var state = DetermineState();

        if (_lastState.WasNot(state))
        {
            if (state == StationState.Rebuilt)
                SoundCue.RuinsRebuilt.Play();
            AnimateToState(state);
        }
    }

    StationState DetermineState()
    {
        // Rebuilt needs an industry whose kind is not "station" and no "ruined" mark. UsedUp needs
        // no situation and a "visited" mark. Anything else is Ruined.
        if (Target.Industry != null && Target.Industry.Kind.ID != "station" && !Target.CustomData.Has("ruined"))
            return StationState.Rebuilt;
        if (Target.Situation == null && Target.CustomData.Has("visited"))
            return StationState.UsedUp;
        return StationState.Ruined;
    }

    void SnapToState(StationState state)
    {
        var showFancy = state == StationState.Rebuilt;
        var showDepleted = state == StationState.UsedUp;

        foreach (var part in _parts)
        {
            part.transform.localPosition = showFancy ? Vector3.zero : part.originalPosition;
            part.transform.localRotation = showFancy ? Quaternion.identity : part.originalRotation;
        }

        // The light is hidden only when the station is UsedUp.
        lightTransform.localScale = Vector3.one * (showDepleted ? 0 : 1);

        // Setting the latch here keeps the next UpdateView from replaying the same state as an
        // animation.
        _lastState.Value = state;
    }

    void AnimateToState(StationState state)
    {
        var showFancy = state == StationState.Rebuilt;
        var showDepleted = state == StationState.UsedUp;

        // Stopping this view's earlier tweens lets a new state interrupt a rebuild that is still
        // running.
        DOTween.Kill(this);
        
        foreach (var part in _parts)
        {
            // Rebuilding is slow and staged: the parts move over 1.5 seconds after .5 seconds and
            // rotate over 2 seconds. Falling back to ruin takes .1 seconds.
            part.transform.DOLocalMove(showFancy ? Vector3.zero : part.originalPosition, showFancy ? 1.5f : .1f)
                .SetDelay(showFancy ? .5f : .01f)
                .SetEase(Ease.InOutQuart).SetId<Tweener>(this);
            part.transform.DOLocalRotate(showFancy ? Vector3.zero : part.originalRotation.eulerAngles,
                    showFancy ? 2 : .1f)
                .SetEase(Ease.InOutQuart).SetId<Tweener>(this);
        }

        lightTransform.DoScale(showDepleted ? 0 : 1, 1).SetId<Tweener>(this);
    }


    class RuinPart
    {
        public Transform transform;
        public Vector3 originalPosition;
        public Quaternion originalRotation;
    }

    public enum StationState
    {
        Ruined,
        Rebuilt,
        UsedUp
    }
}
