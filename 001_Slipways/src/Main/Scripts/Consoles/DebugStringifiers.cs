/*
 * Formatting functions that turn arbitrary values into rich-text strings for the debug console.
 * Each one takes a value and a DebugFormats and returns either markup or null, where null means
 * the value is not of a kind it handles. Sequences and dictionaries format each element with
 * FormatShort, cap the number shown, and can wrap elements in link tags. The link targets are
 * script expressions built from formats.SelfReference that reach the element. Introspection builds
 * a stringifier that lists the public members of types in chosen namespaces, and the fallback
 * covers every other value, including null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Meve.Worlds.Events;
using Meve.Worlds.Models;
using Slipways.Main.Scripts.Consoles;

namespace Slipways.Main.Scripts.Consoles
{
    public static class DebugStringifiers
    {
        public static string EnumerableShort(object result, DebugFormats formats) =>
            Enumerable(result, formats, "[", "]", ", ", limit: 5, links: false);

        public static string EnumerableLong(object result, DebugFormats formats) =>
            Enumerable(result, formats, "[\n\t", "\n]", ",\n\t", limit: 30, links: true);

        public static string Enumerable(object result, DebugFormats formats, string open, string close, string separator,
            int limit, bool links)
        {
            // A string is an IEnumerable of chars, so it is refused here rather than listed one
            // character at a time.
            if (result is string) return null;
            if (result is IDictionary) return null; // We don't want to use this for dicts. Dict does slightly better.
            IEnumerator enumerator = null;
            // Accepts an array, any enumerable or a bare enumerator; an enumerator passed in is
            // advanced by this call and so is consumed.
            if (result is Array array) enumerator = array.GetEnumerator();
            else if (result is IEnumerable enumerable) enumerator = enumerable.GetEnumerator();
            else if (result is IEnumerator e) enumerator = e;
            else return null;
            var builder = new StringBuilder(open);
            var total = 0;
            // The loop runs to the end even past the limit, so total counts every element: with a
            // limit of 5 and 12 items, five are printed and the tail reads "...12 total".
            while (enumerator.MoveNext())
            {
                total++;
                if (total <= limit)
                {
                    if (total > 1) builder.Append(separator);
                    var innerResult = formats.FormatShort(enumerator.Current);
                    if (links)
                    {
                        // The target indexes the element by its zero-based position; if
                        // SelfReference is r3, the first element links to list(r3)[0].
                        string reference = $"list({formats.SelfReference})[{total - 1}]";
                        builder.Append("<link=\"" + reference + "\">" + innerResult + "</link>");
                    }
                    else
                        builder.Append(innerResult);
                }
            }

            // Empty input returns a plain [] so that the multi-line open and close strings of the
            // long form are not printed around nothing.
            if (total == 0) return "[]";
            if (total > limit)
            {
                builder.Append(separator);
                builder.Append($"<color=#777777>...{total} total</color>");
            }

            builder.Append(close);
            return builder.ToString();
        }

        public static string DictShort(object result, DebugFormats formats) =>
            Dict(result, formats, "{", "}", ", ", limit: 5, links: false);

        public static string DictLong(object result, DebugFormats formats) =>
            Dict(result, formats, "{\n\t", "\n}", ",\n\t", limit: 100, links: true);

        public static string Dict(object result, DebugFormats formats, string open, string close, string separator,
            int limit, bool links)
        {
            // Only an IDictionary is accepted; any other value yields null.
            if (!(result is IDictionary dict)) return null;
            var builder = new StringBuilder(open);
            var total = 0;
            foreach (var key in dict.Keys)
            {
                total++;
                if (total > limit) break;
                if (total > 1) builder.Append(separator);
                // Keys are written with their own ToString and get no FormatShort styling; only
                // the values are formatted.
                builder.Append(key);
                builder.Append(": ");
                var innerResult = formats.FormatShort(dict[key]);
                if (links)
                {
                    // The target indexes by the key's text inside single quotes, for example
                    // r3['name'], and the key text is inserted unchanged.
                    string reference = $"{formats.SelfReference}['{key}']";
                    builder.Append("<link=\"" + reference + "\">" + innerResult + "</link>");
                }
                else
                    builder.Append(innerResult);
            }

            if (total == 0) return "{}";
            if (total > limit)
            {
                builder.Append(separator);
                builder.Append($"<color=#777777>...{total} total</color>");
            }

            builder.Append(close);
            return builder.ToString();
        }


        public static string Primitive(object result, DebugFormats formats)
        {
            // Strings are quoted in one colour and the listed numeric types are shown in another;
            // every other type, bool included, returns null.
            if (result is string s) return $"<color=#cc88ff>\"{s}\"</color>";
            if (result is double || result is float || result is int || result is long || result is short ||
                result is byte)
                return $"<color=#ffaaaa>{result}</color>";
            return null;
        }

        /// <summary>
        /// Returns a closure over both arrays that only applies to values whose full type name
        /// starts with one of the given prefixes; for any other value it returns null.
        /// </summary>
        public static DebugFormattingService.Stringifier Introspection(string[] namespacePrefixes, Type[] hiddenClasses) =>
            (result, formats) =>
            {
                var type = result?.GetType();
                var typeName = type?.FullName ?? "";
                if (!namespacePrefixes.Any(prefix => typeName.StartsWith(prefix)))
                    return null;


                var builder = new StringBuilder();
                builder.Append(type.Name);
                // Event sources also get their ID, short-formatted, after the type name.
                if (result is IEventSource source)
                    builder.Append(" " + formats.FormatShort(source.ID));
                builder.Append(" {");

                foreach (var prop in type.GetProperties(System.Reflection.BindingFlags.Instance |
                                                        System.Reflection.BindingFlags.Public))
                {
                    var declaredIn = prop.DeclaringType;
                    // Members declared by a type outside the prefixes, or by a class in
                    // hiddenClasses, are skipped, so members inherited from library base types are
                    // left out.
                    if (namespacePrefixes.Any(prefix => declaredIn.FullName.StartsWith(prefix)) &&
                        !hiddenClasses.Contains(prop.DeclaringType))
                    {
                        var reference = $"{formats.SelfReference}.{prop.Name}";
                        builder.Append("\n\t<link=\"" + reference + "\"><color=#777777>" + prop.Name + ":</color> ");
                        // A getter that throws shows <error> for that member instead of ending the
                        // whole listing; the link tag is closed in both branches.
                        try
                        {
                            builder.Append(formats.FormatShort(prop.GetValue(result)));
                            builder.Append("</link>");
                        }
                        catch (Exception)
                        {
                            builder.Append("<color=#777777><error></color></link>");
                        }
                    }
                }

                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance |
                                                     System.Reflection.BindingFlags.Public))
                {
                    var declaredIn = field.DeclaringType;
                    if (namespacePrefixes.Any(prefix => declaredIn.FullName.StartsWith(prefix)) &&
                        !hiddenClasses.Contains(field.DeclaringType))
                    {
                        var reference = $"{formats.SelfReference}.{field.Name}";
                        // For fields only the name sits inside the link, while for properties the
                        // link also covers the value.
                        builder.Append("\n\t<color=#777777><link=\"" + reference + "\">" + field.Name +
                                       ":</link></color> ");
                        try
                        {
                            builder.Append(formats.FormatShort(field.GetValue(result)));
                        }
                        catch (Exception)
                        {
                            builder.Append("<color=#777777><error></color>");
                        }
                    }
                }

                // The closing brace goes on its own line only when at least one member line was
                // written, so an object with no listed members reads as Foo {}.
                if (builder.ToString().Contains("\n"))
                    builder.Append("\n}");
                else
                    builder.Append("}");

                return builder.ToString();
            };

        public static string FallbackLong(object result, DebugFormats formats) => FallbackShort(result, formats);

        public static string FallbackShort(object result, DebugFormats formats)
        {
            // If ToString is overridden, its text differs from the full type name and is used as
            // is; otherwise the short type name and hash code are shown, such as Widget#12345.
            if (result == null) return "<color=#8888aa><i><null></i></color>";
            var className = result.GetType().FullName;
            var toStr = result.ToString();
            if (toStr != className)
                return toStr;
            return $"{result.GetType().Name}#{result.GetHashCode()}";
        }

        /// <summary>
        /// Text wrapped in PreformattedString is passed through unchanged; any other value returns
        /// null.
        /// </summary>
        public static string Preformatted(object result, DebugFormats formats) =>
            result is HVScriptConsole.PreformattedString preformattedString ? preformattedString.ToString() : null;

    }
}
