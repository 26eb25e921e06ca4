/*
 * Transient map cursor that spawns a VMapCursor view and is built with fine tuning turned off.
 */
namespace Slipways.General.Gamepads.Emulation
{
    using Meve.Worlds.Attributes;
    using Meve.Worlds.Persistence.Attributes;

    [Transient]
    [SpawnsView(typeof(VMapCursor))]
    public class MainMapCursor : UniversalMapCursor
    {
        public MainMapCursor() : base(new Settings
        {
            supportFineTuning = false,
        })
        {
        }
    }
}
