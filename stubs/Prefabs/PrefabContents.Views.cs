// Stand-in content of the game's prefabs (see PrefabContents.cs): the menus' and the flying things'
// prefabs.
using Slipways.Main.Things.Probes.Views;
using UnityEngine;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>A probe's force, which the prefab sets (the flight takes about a second).</summary>
        private static void Things()
        {
            Placeholders.Contents<VProbe>(probe => probe.acceleration = 2f);
        }
    }
}
