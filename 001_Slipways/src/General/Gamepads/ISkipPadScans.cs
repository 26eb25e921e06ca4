namespace Slipways.General.Gamepads
{
    /// <summary>
    /// Use this as a marker on an object which should be
    /// skipped in certain gamepad scanning processes.
    /// </summary>
    public interface ISkipPadScans
    {
        /// <summary>
        /// Whether to be skipped while scanning for <see cref="IPadAware"/>
        /// </summary>
        bool SkippedWhenScanningPadAwares { get; }
    }
}
