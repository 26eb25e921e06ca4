/*
 * Describes the kinds of mod asset the API recognizes. Each RecognizedAssetKind ties an AssetKind
 * value to a display name and a file name prefix, and Mapping, built from All when the class is
 * first used, turns a prefix back into its kind.
 */
using System.Collections.Generic;
using System.Linq;

namespace Slipways.General.Modding.API
{
    public enum AssetKind
    {
        StructureVisual,
        SpriteSheet,
        Sprite,
        TMPSpriteAsset,
        RaceAssets,
        Sound,
        PlanetMaterial
    }

    public class RecognizedAssetKind
    {
        public AssetKind EnumValue { get; }
        public string DisplayName { get; }
        public string FilePrefix { get; }

        private RecognizedAssetKind(AssetKind enumValue, string displayName, string filePrefix)
        {
            EnumValue = enumValue;
            DisplayName = displayName;
            FilePrefix = filePrefix;
        }

        /// <summary>
        /// Static fields initialize in textual order, so these six must stay above All, and All
        /// above Mapping, or those would capture nulls.
        /// </summary>
        public static readonly RecognizedAssetKind Structure = new(AssetKind.StructureVisual, "Structure models", "structure_");
        public static readonly RecognizedAssetKind Icons = new(AssetKind.SpriteSheet, "Icons", "icons_");
        public static readonly RecognizedAssetKind TextIcons = new(AssetKind.TMPSpriteAsset, "Text icons", "text_icons_");
        public static readonly RecognizedAssetKind RaceAssets = new(AssetKind.RaceAssets, "Race assets", "race_");
        public static readonly RecognizedAssetKind Sound = new(AssetKind.Sound, "Sounds", "sound_");
        public static readonly RecognizedAssetKind PlanetMaterial = new(AssetKind.PlanetMaterial, "Planet materials", "planet_");

        public static readonly IReadOnlyList<RecognizedAssetKind> All = new[]
        {
            Structure, Icons, TextIcons, RaceAssets, Sound, PlanetMaterial
        };

        /// <summary>
        /// ToDictionary throws on a repeated key, so each kind in All needs a distinct FilePrefix;
        /// the key "sound_" gives AssetKind.Sound.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, AssetKind> Mapping = All.ToDictionary(
            rak => rak.FilePrefix, rak => rak.EnumValue
        );
    }
}
