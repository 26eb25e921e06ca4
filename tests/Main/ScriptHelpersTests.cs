/*
 * Checks FillFieldsFromPythonDict, which copies a script dictionary's entries onto an object's
 * fields and properties and returns the object: how keys find members, how numbers are converted,
 * and how unknown keys, skipped fields and per-key conversions are handled.
 */
using System;
using System.Collections.Generic;
using Slipways.Main.Scripts;
using Xunit;

namespace Tests.Main
{
    public class ScriptHelpersTests
    {
        /// <summary>
        /// A lowercase field beside UpperCamel properties, so both name forms are covered.
        /// </summary>
        public class Settings
        {
            public string title;
            public float Speed { get; set; }
            public int Count { get; set; }
        }

        private static IDictionary<object, object> Dict(params (string Key, object Value)[] pairs)
        {
            var d = new Dictionary<object, object>();
            foreach (var (k, v) in pairs) d[k] = v;
            return d;
        }

        [Fact]
        public void SnakeKeysFillUpperCamelPropertiesAndPythonNumbersBecomeFloats()
        {
            // "speed" fills Speed and the integer 2 becomes 2f; "count" fills the int Count with
            // 4.
            var s = new Settings().FillFieldsFromPythonDict(Dict(("title", "x"), ("speed", 2), ("count", 4)));

            Assert.Equal("x", s.title);
            Assert.Equal(2f, s.Speed);
            Assert.Equal(4, s.Count);
        }

        [Fact]
        public void UnknownKeyThrowsUnlessMissingFieldsAreIgnored()
        {
            var dict = Dict(("colour", "red"));

            // A key that matches no member throws; with ignoreMissingFields the same call goes
            // through.
            Assert.Throws<InvalidOperationException>(() => new Settings().FillFieldsFromPythonDict(dict));
            new Settings().FillFieldsFromPythonDict(dict, ignoreMissingFields: true);
        }

        [Fact]
        public void SkippedFieldsAndConversionsApply()
        {
            // Called as a plain static method: title is skipped and stays null, and speed's
            // conversion doubles 1.5 to 3.0 before it is stored as 3f.
            var s = ScriptHelpers.FillFieldsFromPythonDict(new Settings(), Dict(("title", "x"), ("speed", 1.5)),
                skippedFields: new[] { "title" },
                conversions: new Dictionary<string, Func<object, object>> { ["speed"] = v => (double) v * 2 });

            Assert.Null(s.title);
            Assert.Equal(3f, s.Speed);
        }
    }
}
