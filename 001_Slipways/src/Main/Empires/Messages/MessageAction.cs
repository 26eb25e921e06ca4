namespace Slipways.Main.Empires.Messages
{
    /// <summary>
    /// The reaction to taking an action while a message is present.
    /// </summary>
    public enum MessageAction
    {
        /// <summary>
        /// No interaction.
        /// </summary>
        NoAction = 0,

        /// <summary>
        /// Dismiss the message.
        /// </summary>
        Dismiss = 1
    }
}
