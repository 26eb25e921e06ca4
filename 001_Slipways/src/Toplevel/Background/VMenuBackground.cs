using System;
using System.Linq;
using DG.Tweening;
using Meve.Worlds.Attributes;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Toplevel.Background;

/// <summary>
/// The menu background: moves the background camera to the framing of the model's current preset
/// ("main" in the menus, "out" for the outro), gliding there when the preset changes.
/// </summary>
[UsesPrefab("Preparation/VMenuBackground")]
public class VMenuBackground : View<UIMMenuBackground>
{
    [Serializable]
    public class Preset
    {
        public string name;
        public Transform cameraAnchor;
    }

    public Preset[] presets = new Preset[0];
    public float transitionDuration = 1.5f;

    private string _shownPreset;

    protected override void OnMount()
    {
        ShowPreset(animated: false);
        Target.ListenTo(Model.Events.AfterChanged, () => ShowPreset(animated: true), this);
    }

    private void ShowPreset(bool animated)
    {
        if (Target.Preset == _shownPreset) return;
        _shownPreset = Target.Preset;

        // A preset the prefab does not frame leaves the camera where it is.
        var anchor = presets.FirstOrDefault(p => p.name == Target.Preset)?.cameraAnchor;
        if (anchor == null || Target.Camera == null) return;

        var cameraTransform = Target.Camera.transform;
        DOTween.Kill(this);
        if (animated)
        {
            // One tween carries both position and rotation from where the camera is now.
            var fromPosition = cameraTransform.position;
            var fromRotation = cameraTransform.rotation;
            DOTween.To(() => 0f, t =>
                {
                    cameraTransform.position = Vector3.Lerp(fromPosition, anchor.position, t);
                    cameraTransform.rotation = Quaternion.Slerp(fromRotation, anchor.rotation, t);
                }, 1f, transitionDuration)
                .SetEase(Ease.InOutSine)
                .SetId(this);
        }
        else
        {
            cameraTransform.position = anchor.position;
            cameraTransform.rotation = anchor.rotation;
        }
    }
}
