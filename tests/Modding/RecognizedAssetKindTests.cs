/*
 * Pins RecognizedAssetKind.Mapping, the table from a file-name prefix to its AssetKind, by
 * checking each of the six prefixes and their total count.
 */
using Slipways.General.Modding.API;
using Xunit;

namespace Tests.Modding
{
    public class RecognizedAssetKindTests
    {
        [Fact]
        public void EachFilePrefixMapsToItsKind()
        {
            Assert.Equal(AssetKind.StructureVisual, RecognizedAssetKind.Mapping["structure_"]);
            Assert.Equal(AssetKind.SpriteSheet, RecognizedAssetKind.Mapping["icons_"]);
            Assert.Equal(AssetKind.TMPSpriteAsset, RecognizedAssetKind.Mapping["text_icons_"]);
            Assert.Equal(AssetKind.RaceAssets, RecognizedAssetKind.Mapping["race_"]);
            Assert.Equal(AssetKind.Sound, RecognizedAssetKind.Mapping["sound_"]);
            Assert.Equal(AssetKind.PlanetMaterial, RecognizedAssetKind.Mapping["planet_"]);
            // The count check makes an added or dropped prefix fail the test, and not only a
            // changed kind.
            Assert.Equal(6, RecognizedAssetKind.Mapping.Count);
        }
    }
}
