/*
 * Checks conversion between word-separated identifiers and UpperCamel names, in both directions.
 */
using Slipways.General.Strings;
using Xunit;

namespace Tests.General
{
    public class IdentifierStylesTests
    {
        [Theory]
        [InlineData("mining_rig", "MiningRig")]
        [InlineData("mining-rig", "MiningRig")]
        [InlineData("ice", "Ice")]
        [InlineData("AlreadyCamel", "AlreadyCamel")]
        public void ToUpperCamelJoinsWordsCapitalized(string id, string expected)
        {
            // Underscores and hyphens both split words. A name with no separator only has its
            // first letter raised, so "AlreadyCamel" stays as it is.
            Assert.Equal(expected, IdentifierStyles.ToUpperCamel(id));
        }

        [Theory]
        [InlineData("RoutingDefault", "routing_default")]
        [InlineData("AchievementFoo", "achievement_foo")]
        [InlineData("UIScale", "ui_scale")]
        [InlineData("Level2Planet", "level2_planet")]
        [InlineData("A_Thing", "a_thing")]
        public void ToSnakeSplitsWordsWithSingleUnderscores(string name, string expected)
        {
            // A run of capitals stays one word until the capital that starts the next word, so
            // "UIScale" becomes "ui_scale". Digits stay with the letters before them, and an
            // existing underscore is not doubled.
            Assert.Equal(expected, IdentifierStyles.ToSnake(name));
        }
    }
}
