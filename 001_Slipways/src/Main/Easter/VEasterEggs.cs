/*
 * Prefab-backed view of EasterEggs that holds the height-map texture EasterEggs applies to a
 * planet.
 */
using Meve.Worlds.Attributes;
using Meve.Worlds.Views;
using UnityEngine;

namespace Slipways.Main.Easter
{
    [UsesPrefab("Easter/VEasterEggs")]
    public class VEasterEggs : View<EasterEggs>
    {
        public Texture2D pico8HeightMap;
    }
}
