/*
 * Turns script results and errors into console text. Objects go through two chains of stringifier
 * functions, one short and one long; each is tried in turn, the first non-null string is used, and
 * a fallback ends each chain. Error traces lose every line that matches a registered filter, then
 * Python-style error and frame lines are styled, or on request the trace is cut down to only those
 * lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Worlds.Elements;
using Meve.Worlds.Models;
using Meve.Worlds.Services;
using Meve.Worlds.Views;
using Meve.Extensions;
using static Slipways.General.G;
using Slipways.General.UI;

namespace Slipways.Main.Scripts.Consoles
{
    public class DebugFormattingService : Service
    {
        public static readonly Regex RRethrow = new Regex(@"^Rethrow.*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        public static readonly Regex RPyError = new Regex(@"^\w+Error: .*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        public static readonly Regex RPyStack = new Regex(@"^File(.+), line(.+)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        /// <summary>
        /// Splits a frame line into the "File ..., line N" head (group 1) and the rest, so that
        /// only the head is styled when shortening.
        /// </summary>
        public static readonly Regex RPyFileAndLine = new Regex(@"^(File.+, line \d+)(.+)$", RegexOptions.IgnoreCase | RegexOptions.Multiline);
               
        public delegate string Stringifier(object result, DebugFormats formats);
        public delegate string Formatter(object result);

        private DebugFormats _formats;

        public override void OnInitialize()
        {
            // _formats wraps this service's own FormatObjectShort and FormatObjectLong, so
            // stringifiers are handed the full chains; it exists only after OnInitialize, which
            // SetSelfReferenceIdentifier relies on.
            _formats = new DebugFormats(new HVScriptConsole.Formatter(FormatObjectShort), new HVScriptConsole.Formatter(FormatObjectLong));
            
            // Each regex drops any trace line it matches anywhere, e.g. every line containing "at
            // IronPython.".
            FilterStacktrace(new Regex(@"at Microsoft\.Scripting"));
            FilterStacktrace(new Regex(@"\(wrapper remoting-invoke-with-check\)"));
            FilterStacktrace(new Regex(@"\(wrapper dynamic-method\)"));
            FilterStacktrace(new Regex(@"at System\.Dynamic"));
            FilterStacktrace(new Regex(@"at IronPython\."));
            FilterStacktrace(new Regex(@"at <"));
            FilterStacktrace(new Regex(@"at Slipways\.Main\.Scripts\.ScriptingService\."));
            FilterStacktrace(new Regex(@"at Slipways\.Main\.Scripts\.Consoles\.HVScriptConsole\.ExecuteCommand"));
            
            // Registration inserts at the front, so the order tried is the reverse of these calls:
            // long runs Preformatted, Primitive, DictLong, EnumerableLong, Introspection,
            // FallbackLong; short runs Primitive, DictShort, EnumerableShort, FallbackShort.
            RegisterLongStringifier(DebugStringifiers.Introspection(
                new[]{"Slipways."},
                new[]{typeof(Model), typeof(View), typeof(Element)}));

            RegisterShortStringifier(DebugStringifiers.EnumerableShort);
            RegisterLongStringifier(DebugStringifiers.EnumerableLong);

            RegisterShortStringifier(DebugStringifiers.DictShort);
            RegisterLongStringifier(DebugStringifiers.DictLong);

            RegisterLongStringifier(DebugStringifiers.Primitive);
            RegisterShortStringifier(DebugStringifiers.Primitive);

            RegisterLongStringifier(DebugStringifiers.Preformatted);
        }


        private List<Stringifier> _shortStringifiers = new List<Stringifier>()
        {
            DebugStringifiers.FallbackShort
        };

        private List<Stringifier> _longStringifiers = new List<Stringifier>()
        {
            DebugStringifiers.FallbackLong
        };

        /// <summary>
        /// Inserting at index 0 gives a newer stringifier priority over all earlier ones and keeps
        /// the fallback last.
        /// </summary>
        public void RegisterShortStringifier(Stringifier stringifierFn) => _shortStringifiers.Insert(0, stringifierFn);

        public void RegisterLongStringifier(Stringifier stringifierFn) => _longStringifiers.Insert(0, stringifierFn);

        private List<Regex> _stacktraceFilters = new List<Regex>();

        public void FilterStacktrace(Regex dropLinesMatching) => _stacktraceFilters.Add(dropLinesMatching);

        public void SetSelfReferenceIdentifier(string objectName) => _formats.SelfReference = objectName;
        /// <summary>
        /// Select is lazy, so stringifiers after the first non-null result are never called; First
        /// throws InvalidOperationException if every one returns null.
        /// </summary>
        public string FormatObjectLong(object result) =>
            _longStringifiers.Select(strFn => strFn(result, _formats)).First(str => str != null);
        public string FormatObjectShort(object result) =>
            _shortStringifiers.Select(strFn => strFn(result, _formats)).First(str => str != null);

        public string FormatException(Exception e)
        {
            string errorText = $"{e.GetType().Name}: {e.Message}\n";
            string trace = e.StackTrace.Split('\n')
                .Where(line => !_stacktraceFilters.Any(filter => filter.IsMatch(line))).JoinToString("\n");
            errorText += trace;
            // Inner exceptions are formatted recursively, each under a "Caused by:" line, so the
            // chain reads outermost first.
            if (e.InnerException != null)
                errorText += $"\nCaused by:\n" + FormatException(e.InnerException);
            return HighlightStacktrace("<color=#ff6666>" + errorText + "</color>");
        }

        public string FormatError(string message, string stacktrace, bool highlight = true, bool shorten = false)
        {
            string trace = stacktrace.Split('\n')
                .Where(line => !_stacktraceFilters.Any(filter => filter.IsMatch(line))).JoinToString("\n");

            message = TextStyle.ConsoleErrorHeader.Apply(message);
            // highlight wins: shorten takes effect only when highlight is false, and with both
            // false the filtered trace is only styled.
            if (highlight)
            {
                trace = HighlightStacktrace(trace);
            }
            else if(shorten)
            {
                trace = ShortenedPythonStacktrace(trace);
            }
            
            trace = TextStyle.ConsoleError.Apply(trace);
            return "<color=#ff6666>" + message + "\n" + trace + "</color>";
        }

        /// <summary>
        /// The regexes are Multiline, so ^ and $ match at each line of the trace.
        /// </summary>
        public static string HighlightStacktrace(string trace)
        {
            trace = RRethrow.Replace(trace, match => TextStyle.ConsoleErrorHeader.Wrap(match.Value));
            trace = RPyError.Replace(trace,  match => TextStyle.ConsoleErrorHeader.Wrap(match.Value));
            trace = RPyStack.Replace(trace, match => TextStyle.ConsoleErrorHeader.Wrap(match.Value));
            trace = Templating.ProcessString(trace);
            return trace;
        }

        public static string ShortenedPythonStacktrace(string trace)
        {
            trace = RRethrow.Replace(trace, match => $"!!!{match.Value}");
            trace = RPyError.Replace(trace, match => $"!!!{match.Value}");
            trace = RPyFileAndLine.Replace(trace,
                match => $"!!!{TextStyle.ConsoleErrorHeader.Apply(match.Groups[1].Value)}{match.Groups[2].Value}");
            trace = trace.Split('\n').Where(line => line.StartsWith("!!!")).Select(line => line.Substring(3)).JoinToString("\n");
            trace = Templating.ProcessString(trace);
            return trace;
        }
    }

}
