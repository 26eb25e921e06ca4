// Stand-in content of the game's prefabs (see PrefabContents.cs): the end screen's.
using System.Linq;
using Slipways.Main.Endgame.StarDisplay;
using Slipways.Main.Things.Nodes.Views;
using UnityEngine;

namespace Prefabs
{
    public static partial class PrefabContents
    {
        /// <summary>
        /// A scoring star's variants, one for each character a star pattern holds (its key's first
        /// character is the pattern's), and a node tag's zoom settings, the in-game one and the end
        /// screen's that the end screen switches between.
        /// </summary>
        private static void Endgame()
        {
            Placeholders.Contents<HVScoringStar>(star => star.variants = new[] { "-", "o", "X", "S", "M", "N" }
                .Select(key => new HVScoringStar.StarVariant
                {
                    key = key,
                    body = new Material((Shader)null) { name = "star body " + key },
                    fringe = new Material((Shader)null) { name = "star fringe " + key },
                })
                .ToArray());
            Placeholders.Contents<VNodeTag>(tag => tag.settings = new[] { "ingame", "endgame" }
                .Select(key => new VNodeTag.Setting { key = key })
                .ToArray());
        }
    }
}
