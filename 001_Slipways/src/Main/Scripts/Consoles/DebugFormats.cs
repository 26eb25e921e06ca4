/*
 * Bundles the short and long object formatters and an optional self-reference name, passed as one
 * object to every stringifier.
 */
namespace Slipways.Main.Scripts.Consoles
{
    public class DebugFormats
    {
        public HVScriptConsole.Formatter FormatShort { get; }

        public HVScriptConsole.Formatter FormatLong { get; }

        public string SelfReference { get; set; }

        public DebugFormats(HVScriptConsole.Formatter formatShort, HVScriptConsole.Formatter formatLong)
        {
            FormatShort = formatShort;
            FormatLong = formatLong;
        }
    }
}
