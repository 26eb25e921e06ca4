/*
 * Holds a quality's icon display data, filled from a script dictionary; Type is already "neutral"
 * before the dictionary is applied.
 */
using System.Collections.Generic;
using Slipways.Main.Scripts;

namespace Slipways.Main.Things.Nodes.Qualities {
public class QualityIconData {
    public string SubIcon { get; set; }
    public string Text { get; set; }
    public string Type { get; set; } = "neutral";
    public string MainIcon { get; set; }

    public static QualityIconData From(IDictionary<object, object> dict) => 
        ScriptHelpers.FillFieldsFromPythonDict(
            new QualityIconData(), dict, false);
}
}
