/*
 * Names the actions that can be prevented: undo and skipping a year.
 */
namespace Slipways.Main.States
{
    public enum PreventableAction
    {
        Undo,
        SkipYear,
    }
}
