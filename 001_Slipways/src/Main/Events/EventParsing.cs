/*
 * Turns a text spec such as `name(arg, key=value)` into a name, a positional-argument array and a
 * keyword-argument dictionary, converting each argument to an int, a float or a plain string.
 * ScriptedCondition and ScriptedEffect call this first, then build their script class from the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Slipways.Main.Events
{
    /// <summary>
    /// Parses condition and effect specifications of the form name(arguments).
    /// </summary>
    public static class EventParsing
    {
        public static ConditionOrEffect ParseConditionOrEffect(string spec)
        {
            // The regex is not anchored, so leading text is skipped and anything after the first
            // closing parenthesis is ignored; a spec with no word characters at all throws.
            var match = RNameAndArgs.Match(spec);
            if (!match.Success)
                throw new ArgumentException(
                    $"'{spec}' is not a valid condition/effect, should be of the form: name(arguments).");

            var name = match.Groups[1].Value;
            var positionalArgs = new List<object>();
            var keywordArgs = new Dictionary<string, object>();
            // Group 3 is the text inside the parentheses. A bare name such as `foo` or an empty
            // `foo()` yields empty argument collections.
            if (match.Groups[3].Success && !string.IsNullOrWhiteSpace(match.Groups[3].Value))
            {
                // Commas always split arguments; there is no quoting, so a string value cannot
                // itself contain a comma.
                var args = match.Groups[3].Value
                    .Split(',')
                    .Select(a => a.Trim())
                    .ToArray();
                foreach (var arg in args)
                {
                    // Any argument containing '=' counts as a keyword argument; the rest keep
                    // their order in the positional array.
                    if (arg.Contains("="))
                        ParseKeywordArgInto(arg, keywordArgs);
                    else
                        positionalArgs.Add(ParseArgValue(arg));
                }
            }

            return new ConditionOrEffect
            {
                name = name,
                positionalArgs = positionalArgs.ToArray(),
                keywordArgs = keywordArgs
            };
        }

        private static void ParseKeywordArgInto(string arg, Dictionary<string, object> target)
        {
            // Only the first '=' separates key from value, so `a=b=c` stores key `a` with the
            // string value `b=c`. A repeated key keeps the last value.
            var parts = arg.Split(new[] { '=' }, 2)
                .Select(s => s.Trim())
                .ToArray();
            target[parts[0]] = ParseArgValue(parts[1]);
        }

        private static object ParseArgValue(string value)
        {
            // Int is tried before float, and NumberStyles.Any allows a decimal point. So `3` and
            // `2.0` become int 3 and 2, `2.5` becomes float 2.5, and `abc` stays a string.
            var isInt = int.TryParse(value, NumberStyles.Any,
                CultureInfo.InvariantCulture, out var intValue);
            var isFloat = float.TryParse(value, NumberStyles.Any,
                CultureInfo.InvariantCulture, out var floatValue);
            if (isInt)
                return intValue;
            if (isFloat)
                return floatValue;
            return value;
        }

        /// <summary>
        /// The lazy `.*?` stops at the first ')', so for `f(g(1),2)` the argument text is just
        /// `g(1`.
        /// </summary>
        private static readonly Regex RNameAndArgs =
            new Regex(@"(\w+)(\((.*?)\))?");

        public struct ConditionOrEffect
        {
            public string name;
            public object[] positionalArgs;
            public Dictionary<string, object> keywordArgs;
        }
    }
}
