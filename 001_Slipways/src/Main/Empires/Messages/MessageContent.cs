/*
 * Holds the script-built data of one message: text and picture, importance and priority, click and
 * dismiss handlers that return the next action, expiry in months, and a discard rule that Message
 * fills in when it is left null.
 */
using Slipways.Main.Empires.Races;
using System;

namespace Slipways.Main.Empires.Messages
{
    public class MessageContent
    {
        public bool Important { get; set; }
        public int Priority { get; set; } = 0;
        public string Picture { get; set; }
        public string ShortText { get; set; }
        public Func<MessageAction> WhenClicked { get; set; }
        public Func<MessageAction> WhenDismissed { get; set; }
        public int? ExpiresIn { get; set; }
        public bool Downgraded { get; set; }
        public float Delay { get; set; }
        public float? DowngradeIn { get; set; } = null;
        public Func<bool> DiscardCondition { get; set; } = null;
    }
}
