namespace Slipways.General.Gamepads
{
    /// <summary>
    /// For scripting convenience, the standard XInput axes as constants
    /// </summary>
    public static class Axis
    {
        /// <summary>
        /// The "Left Trigger" axis.
        /// </summary>
        public const int TriggerL = 9;

        /// <summary>
        /// The "Right Trigger" axis.
        /// </summary>
        public const int TriggerR = 10;
    }
}
