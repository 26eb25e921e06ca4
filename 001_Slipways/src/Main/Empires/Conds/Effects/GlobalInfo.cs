/*
 * A global effect that only carries text for a context; GlobalConditions.ExtraInformationFor
 * gathers the texts of active conditions whose context matches.
 */
namespace Slipways.Main.Empires.Conds.Effects
{
    public class GlobalInfo : IGlobalEffect
    {
        public string Context { get; }
        public string Text { get; }

        public GlobalInfo(string context, string text)
        {
            Context = context;
            Text = text;
        }
    }
}
