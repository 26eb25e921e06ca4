/*
 * Drives a row of archive lights from the game's "archive_level" count and the structure's
 * progress. Each light is set to one of three levels. On mount the lights are set instantly. On
 * every model change, only lights whose level differs from _lightState are tweened, and a sound
 * plays when a light reaches level 2.
 */
using Meve.Utilities;
using Meve.Worlds.Views;
using System.Linq;
using DG.Tweening;
using Meve.Extensions;
using Meve.Worlds.Models;
using Slipways.General.Audio;
using Slipways.Main.Things.Nodes.Progresses;
using Slipways.Toplevel.Governing;
using UnityEngine;

namespace Slipways.Main.Things.Structures.Views.Individual;

public class VStructureArchive : View<Structure>
{
    public Light[] successiveLights;
    public LightLevel[] lightLevels;

    int[] _lightState;

    protected override void OnMount()
    {
        // -1 basically means 'unknown'
        _lightState = Enumerable.Range(0, successiveLights.Length).Select(i=>-1).ToArray();
        // Because every light starts at -1 and DetermineLevel returns only 0 to 2, this first pass
        // applies a level to every light.
        UpdateView(true);
        Target.ListenTo(Model.Events.AfterChanged, () => UpdateView(false), this);
    }

    void UpdateView(bool immediate)
    {
        foreach (var (i, lastState) in _lightState.Enumerate())
        {
            var state = DetermineLevel(i);

            if (state != lastState)
            {
                _lightState[i] = state;
                
                // The level indexes lightLevels directly, so that array needs at least three
                // entries.
                var level = lightLevels[state];
                var lightComponent = successiveLights[i];
                // Level 0 switches the light off entirely.
                lightComponent.enabled = state != 0;

                if (immediate)
                {
                    lightComponent.color = level.color;
                    lightComponent.intensity = level.intensity;
                }
                else
                {
                    if (state == 2)
                        SoundCue.StructureImportantActivation.Play();

                    lightComponent.DOColor(level.color, .2f).SetId<Tweener>(this);
                    DOTween.To(() => lightComponent.intensity, v => lightComponent.intensity = v, level.intensity, .2f)
                        .SetId<Tweener>(this);
                }
            }
        }
    }

    /// <summary>
    /// Lights below the stored paper count are full, the light at the count reflects current
    /// processing, and lights above it stay off. With containedPapers at 2, lights 0 and 1 return
    /// 2, light 2 depends on progress, and light 3 returns 0.
    /// </summary>
    int DetermineLevel(int whichLight)
    {
        var containedPapers = World.Only<IGameGovernor>().CustomData.GetAsOr("archive_level", 0);

        var progress = NumericProgress.For(Target);

        if (containedPapers > whichLight)
            return 2;
        // With no progress on the structure, only lights already covered by containedPapers can be
        // lit.
        if (progress == null)
            return 0;
        if (containedPapers != whichLight)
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
