/*
 * Turns newline-separated effect declarations into effects bound to a list of known effect types,
 * and lets each effect be applied to a host or described. ParseAllEffects trims each line and
 * drops blank ones, then matches each line to effect types by name. Among the name matches, it
 * picks the first type that can also parse the parameters. An unknown name is logged and skipped,
 * but a known name with unparseable parameters throws. Applying passes the host and the stored
 * parameters to the type's action, and describing goes through the type's explanation.
 */
using System.Collections.Generic;
using System.Linq;
using Meve.Extensions;
using Slipways.Main.Technologies;
using Dorsadex.Exceptions;

#nullable enable

namespace Slipways.General.GameData.Effects
{
    public class DeclarativeEffect<THost>
    {
        public string SourceDeclaration { get; }
        public DeclarativeEffectType<THost> EffectType { get; }
        public IReadOnlyDictionary<string, object> Parameters { get; }

        public DeclarativeEffect(string sourceDeclaration, DeclarativeEffectType<THost> effectType,
                                 IReadOnlyDictionary<string, object> parameters)
        {
            SourceDeclaration = sourceDeclaration;
            EffectType = effectType;
            // ToDictionary builds a new dictionary, so adding or removing keys in the caller's
            // dictionary later does not change this effect's parameters.
            Parameters = parameters.ToDictionary(p => p.Key, p => p.Value);
        }

        public void Apply(THost host) => EffectType.Action(host, Parameters);

        public string? Describe()
        {
            var output = EffectType.Explanation(Parameters);
            // Only one trailing period is removed: "Gain 2 credits." becomes "Gain 2 credits",
            // while a null explanation is returned as null.
            if (output?.EndsWith(".") == true)
                return output.Substring(0, output.Length - 1);
            return output;
        }
    }

    public static class DeclarativeEffects
    {
        public static IEnumerable<DeclarativeEffect<TAction>> ParseAllEffects<TAction>(
            string declarationList,
            IReadOnlyList<DeclarativeEffectType<TAction>> knownEffectTypes)
        {
            // This is an iterator, so this check and all parsing run only when the result is
            // enumerated, and a ParseException surfaces during enumeration rather than at the
            // call.
            if (string.IsNullOrEmpty(declarationList)) yield break;
            var declarations = declarationList
                              .Split('\n')
                              .Select(d => d.Trim())
                              .Where(d => !string.IsNullOrEmpty(d))
                              .ToArray();

            foreach (var declaration in declarations)
            {
                // Any type whose name matches the line is a candidate, so several types may share
                // a name and differ only in the parameters they accept.
                var candidates = knownEffectTypes.Where(et => et.NameMatches(declaration)).ToArray();
                if (candidates.Length == 0)
                {
                    UnityEngine.Debug.LogWarning("Unknown effect name, skipping this effect: " + declaration);
                    continue;
                }

                // The order of knownEffectTypes decides ties: the first candidate that accepts the
                // parameters wins.
                var typeMatch = candidates.FirstOrDefault(type => type.CanParseParameters(declaration));
                if (typeMatch == null)
                    throw new ParseException("Incorrect parameter types in declaration: " + declaration);
                yield return typeMatch.Parse(declaration);
            }
        }

        /// <summary>
        /// Wraps ParseAllEffects in a function of the text alone, with the known effect types
        /// already bound.
        /// </summary>
        public static System.Func<string, IEnumerable<DeclarativeEffect<TAction>>> ColumnParser<TAction>(
            IReadOnlyList<DeclarativeEffectType<TAction>> knownEffectTypes)
            => str => ParseAllEffects(str, knownEffectTypes);

        public static string DescribeEffects(ICollection<DeclarativeEffect<IEffectActivation>> effects)
        {
            // If any effect has the identifier "description", only those effects are described and
            // all others are hidden; otherwise every effect is. Null descriptions are dropped and
            // the rest are joined one per line.
            var defaults =
                effects.Any(e => e.EffectType.Identifier == "description")
                    ? effects.Where(e => e.EffectType.Identifier == "description")
                    : effects;
            return defaults.Select(e => e.Describe())
                           .Where(desc => desc != null)
                           .Select(Localizations.Localization.MakeSentence)
                           .JoinToString("\n");
        }
    }
}
