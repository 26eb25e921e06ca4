/*
 * Describes one view segment: Name picks a generator in ViewSegments and Config is handed to it;
 * From fills both from a Python-side dictionary.
 */
using System.Collections.Generic;
using Slipways.Main.Scripts;

namespace Slipways.Toplevel.Preps.Views.Segments
{
    public class SegmentSpec
    {
        public string Name { get; set; }
        public IDictionary<object, object> Config { get; set; }

        public static SegmentSpec From(IDictionary<object, object> dict)
        {
            var config = new SegmentSpec();
            config = config.FillFieldsFromPythonDict(dict);
            return config;
        }

    }
}
