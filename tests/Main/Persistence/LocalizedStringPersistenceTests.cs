using Slipways.General.Localizations;
using Slipways.Toplevel.Persistent;
using Xunit;

namespace Tests.Main.Persistence
{
    public class LocalizedStringPersistenceTests
    {
        // A finished game's save holds localized strings (its ending's heading); it must read back.
        [Fact]
        public void ASavedLocalizedStringReadsBackWithItsIdAndParameters()
        {
            var persister = PersistenceHelpers.GetPersister();
            var saved = persister.Serialize(new LocalizedString("ranked.end.heading", "The end", 3));

            var read = persister.Parse<LocalizedString>(saved);

            Assert.Equal("ranked.end.heading", read.ID);
            Assert.Equal(persister.Serialize(read), saved);
        }
    }
}
