/*
 * Sets the computer's inner light to one of three levels based on its progress and shutdown state.
 * OnMount applies the level instantly. UpdateView, run on each model change, tweens colour and
 * intensity over .2 seconds when the level changes, and plays a sound when it reaches 2.
 */
using DG.Tweening;
using Meve.Utilities;
using Meve.Worlds.Models;
using Meve.Worlds.Views;
using Slipways.General.Audio;
using Slipways.Main.Things.Nodes.Progresses;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureComputer : View<Structure>
{
    public Light innerLight;
    public LightLevel[] lightLevels;

    Latch<int> _shownLevel = 0;

    protected override void OnMount()
    {
        var level = DetermineLevel();
        _shownLevel.Value = level;
        // Levels index lightLevels directly, so it needs at least three entries.
        var levelSettings = lightLevels[_shownLevel.Value];
        innerLight.color = levelSettings.color;
        innerLight.intensity = levelSettings.intensity;

        Target.ListenTo(Model.Events.AfterChanged, UpdateView, this);
    }

    void UpdateView()
    {
        if (_shownLevel.WasNot(DetermineLevel()))
        {
            if (_shownLevel.Value == 2)
                SoundCue.StructureImportantActivation.Play();
            
            var level = lightLevels[_shownLevel.Value];
            // Earlier tweens tagged with this view are stopped so that they do not fight the new
            // ones.
            DOTween.Kill(this);
            innerLight.DOColor(level.color, .2f).SetId<Tweener>(this);
            DOTween.To(() => innerLight.intensity, v => innerLight.intensity = v, level.intensity, .2f).SetId<Tweener>(this);
        }
    }

    /// <summary>
    /// No progress, or a "shutdown" value above 0, gives level 0. Completed progress gives level 2,
    /// and positive yearly progress gives level 1.
    /// </summary>
    int DetermineLevel()
    {
        var progress = NumericProgress.For(Target);
        if (progress == null)
            return 0;
        if (Target.CustomData.GetAsOr("shutdown", 0) > 0)
            return 0;
        if (progress.IsCompleted)
            return 2;
        if (progress.CalculateYearlyProgress() > 0) // this means processing is on and actively accumulating progress
            return 1;
        return 0;
    }

    [System.Serializable]
    public class LightLevel
    {
        public Color color;
        public float intensity;
    }
}
