using Slipways.Main.Events;
using Xunit;

namespace Tests.Main
{
    // The specs that scripted events name their conditions and effects by.
    public class EventParsingTests
    {
        [Fact]
        public void AnEffectWrittenWithEmptyParenthesesTakesNoArguments()
        {
            var effect = EventParsing.ParseConditionOrEffect("take_in_survivors()");

            Assert.Equal("take_in_survivors", effect.name);
            Assert.Empty(effect.positionalArgs);
            Assert.Empty(effect.keywordArgs);
        }
    }
}
