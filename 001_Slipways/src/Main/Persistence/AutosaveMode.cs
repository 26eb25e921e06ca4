/*
 * Distinguishes fully automatic autosaving from saves that are triggered manually.
 */
namespace Slipways.Main.Persistence
{
    public enum AutosaveMode
    {
        FullAuto,
        ManuallyTriggered
    }
}
