// Stand-in content of the game's prefabs (see PrefabContents.cs): the campaign's galaxy map.
using System.Linq;
using Slipways.Toplevel.Preps.Views.Galaxies;
using UnityEngine;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>
        /// A mission marker's ring states, one for each state it shows (idle, hovered, selected,
        /// locked), and the galaxy backdrop's blink, a rise and fall over its length.
        /// </summary>
        private static void Campaign()
        {
            Placeholders.Contents<VSelectorScenario>(marker => marker.ringStates = new[] { "idle", "hovered", "selected", "locked" }
                .Select(key => new VSelectorScenario.RingState
                {
                    key = key,
                    material = new Material((Shader)null) { name = "ring " + key },
                    sizeMultiplier = 1f,
                })
                .ToArray());
            Placeholders.Contents<HVGalaxyBackdrop>(galaxy => galaxy.blinkCurve = new AnimationCurve(
                new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        }
    }
}
