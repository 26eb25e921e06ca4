/*
 * Describes one kind of effect: an identifier, an ordered list of parameter parsers, an action
 * that applies it to a host, and an explanation text. A declaration such as "factor(-1, 3, even)"
 * is matched by name and its argument list is split at top-level commas. The pieces are paired
 * with the parameters by position. CanParseParameters checks the count and each piece, and Parse
 * turns them into a name-to-value dictionary wrapped in a DeclarativeEffect. The nested Builder
 * collects these parts fluently.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Dorsadex.Exceptions;

namespace Slipways.General.GameData.Effects
{
    /// <summary>
    /// Declaratively defines an effect that can be applied to certain contexts.
    /// Effects take the form: NAME(...PARAMS)
    ///
    /// Examples of effects:
    /// cfactor(whole 0.3, slate 0.1)
    /// force(with hydrogeology, unforce)
    /// </summary>
    /// <typeparam name="THost">The type of entity on which the effect applies.</typeparam>
    public class DeclarativeEffectType<THost>
    {
        public delegate void EffectAction(THost host, IReadOnlyDictionary<string, object> parameters);

        public delegate string EffectExplanation(IReadOnlyDictionary<string, object> parameters);

        public DeclarativeEffectType(string identifier, EffectAction action, EffectExplanation explanation,
            params IDeclarativeParam[] parameters)
        {
            Identifier = identifier;
            Parameters = parameters;
            Action = action;
            Explanation = explanation ?? NullExplanation(identifier);
        }

        public string Identifier { get; }
        public IReadOnlyList<IDeclarativeParam> Parameters { get; }
        public EffectAction Action { get; }
        public EffectExplanation Explanation { get; }

        public static Builder Build(string identifier) => new Builder(identifier);

        /// <summary>
        /// Returns true if the given declaration names this effect type.
        /// Throws for invalid declarations.
        /// 
        /// Examples of declarations: "factor(2)", "factor ( 2 )", "factor(-1, 3, even)".
        /// </summary>
        public bool NameMatches(string declaration)
        {
            // Group 1 is the name; group 2 is everything between the first "(" and the final ")",
            // e.g. "factor ( 2 )" gives "factor" and " 2 ".
            var match = FullEffectRegex.Match(declaration);
            if (!match.Success) throw new ParseException($"Invalid effect syntax: '{declaration}'");
            var name = match.Groups[1].Value;
            return name == Identifier;
        }

        private const string OpeningChars = "(\"";
        private const string ClosingChars = ")\"";

        public bool CanParseParameters(string declaration)
        {
            var decl = ExtractParameters(declaration).ToArray();
            // A count mismatch fails before any parameter is tried; invalid syntax throws
            // ArgumentException from ExtractParameters instead of returning false.
            if (decl.Length != Parameters.Count) return false;
            var parsed = Parameters.Zip(decl, (param, str) => param.CanParse(str));
            return parsed.All(result => result);
        }

        /// <summary>
        /// Parses the declaration into a concrete structure that can be applied on entities in the main simulation.
        /// </summary>
        public DeclarativeEffect<THost> Parse(string declaration)
        {
            // No count or CanParse check happens here: Zip stops at the shorter sequence, so extra
            // or missing pieces are not reported, and each ParseValue may throw on bad text. Two
            // parameters with the same name make ToDictionary throw.
            var parameters = Parameters
                .Zip(ExtractParameters(declaration), (param, str) => (name: param.Name, param.ParseValue(str)))
                .ToDictionary(tuple => tuple.name, tuple => tuple.Item2);
            return new DeclarativeEffect<THost>(declaration, this, parameters);
        }


        private static readonly Regex FullEffectRegex = new Regex(@"^\s*(\w+)\s*\((.*)\)\s*$");

        private static IEnumerable<string> ExtractParameters(string declaration)
        {
            var match = FullEffectRegex.Match(declaration);
            if (!match.Success) throw new System.ArgumentException("Not a correct declaration.");
            var parameterList = match.Groups[2].Value;
            return SplitParameters(parameterList);
        }

        private static IEnumerable<string> SplitParameters(string parameterList)
        {
            // The stack holds the index of each open delimiter kind, 0 for "(" and 1 for a quote.
            // A quote closes only when a quote is on top, and otherwise opens; an unmatched ")" is
            // ignored. Commas split only while the stack is empty, and start marks the last
            // splitting comma.
            var stack = new Stack<int>();
            int start = -1;
            for (int i = 0; i < parameterList.Length; i++)
            {
                var chr = parameterList[i];
                var closing = ClosingChars.IndexOf(chr);
                var opening = OpeningChars.IndexOf(chr);
                if (closing >= 0 && stack.Count > 0 && stack.Peek() == closing)
                {
                    stack.Pop();
                }
                else if (opening >= 0)
                {
                    stack.Push(opening);
                }
                else if (chr == ',' && stack.Count == 0)
                {
                    // Example: a, f(b, c), "x, y" yields "a", "f(b, c)" and the quoted "x, y" with
                    // its quotes kept.
                    yield return parameterList.Substring(start + 1, i - 1 - start).Trim();
                    start = i;
                }
            }

            // The final piece is always yielded, so an empty list produces one empty string.
            yield return parameterList.Substring(start + 1, parameterList.Length - 1 - start).Trim();
        }


        /// <summary>
        /// Parameters are appended in call order, which becomes their positional order in
        /// declarations; an action left unset is passed on as null.
        /// </summary>
        public class Builder
        {
            private string _id;
            private EffectAction _action;
            private EffectExplanation _explanation;
            private List<IDeclarativeParam> _params = new List<IDeclarativeParam>();

            public Builder(string id)
            {
                _id = id;
            }

            public Builder AppliedBy(EffectAction action)
            {
                _action = action;
                return this;
            }

            public Builder ExplainedBy(EffectExplanation explanation)
            {
                _explanation = explanation;
                return this;
            }

            public Builder WithParam(IDeclarativeParam param)
            {
                _params.Add(param);
                return this;
            }

            public Builder WithString(string paramName) => WithParam(new StringParam(paramName));
            public Builder WithPercentage(string paramName) => WithParam(new PercentageParam(paramName));
            public Builder WithFloat(string paramName) => WithParam(new FloatParam(paramName));
            public Builder WithRefSet(string paramName) => WithParam(new RefSetParam(paramName));

            public Builder WithResourceList(string paramName) => WithParam(new ResourceListParam(paramName));
            public DeclarativeEffectType<THost> Create() => new DeclarativeEffectType<THost>(_id, _action, _explanation, _params.ToArray());
        }

        /// <summary>
        /// Example: a type "factor" with parameter amount parsed as 2 explains itself as
        /// "undescribed effect: factor(amount = 2)".
        /// </summary>
        public EffectExplanation NullExplanation(string effectIdentifier) =>
            parameters =>
                $"undescribed effect: {effectIdentifier}({parameters.Select(p => $"{p.Key} = {p.Value}").JoinToString(", ")})";
    }
}
