/*
 * Parameter parsers for declarative effects, each pairing a name with a CanParse test and a
 * ParseValue that returns a boxed value: text, a signed percentage as an int, a float, a resource
 * list, or a RefSet. RefSet names things as a kind plus one or more ids. It can expand them to
 * "kind.id" references and builds localized text for where an effect applies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Slipways.Main.Things.Nodes;
using Slipways.Main.Things.Planets;
using Slipways.Main.Things.Structures;
using Slipways.Main.Things.Nodes.Products;

namespace Slipways.General.GameData.Effects
{
    public abstract class DeclarativeParam : IDeclarativeParam
    {
        protected DeclarativeParam(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public abstract bool CanParse(string declaration);

        public abstract object ParseValue(string declaration);
    }

    public class StringParam : DeclarativeParam
    {
        public StringParam(string name) : base(name)
        {
        }

        public override bool CanParse(string declaration) => true;

        public override object ParseValue(string declaration) => declaration.Trim();
    }

    public class PercentageParam : DeclarativeParam
    {
        public PercentageParam(string name) : base(name)
        {
        }

        /// <summary>
        /// Accepts an optional sign, digits and a trailing "%"; ParseValue drops the "%" and keeps
        /// the whole-number value, e.g. "-3%" gives -3, not -0.03.
        /// </summary>
        private static readonly Regex PercentageRegex = new Regex(@"^[+-]?\d+%$");

        public override bool CanParse(string declaration) => PercentageRegex.IsMatch(declaration);

        public override object ParseValue(string declaration) =>
            int.Parse(declaration.Substring(0, declaration.Length - 1), CultureInfo.InvariantCulture);
    }

    public class FloatParam : DeclarativeParam
    {
        public FloatParam(string name) : base(name)
        {
        }

        /// <summary>
        /// No exponent or leading "." is accepted; parsing uses invariant culture, so "." is the
        /// decimal point.
        /// </summary>
        private static readonly Regex NumberRegex = new Regex(@"^[+-]?\d+(\.\d+)?$");

        public override bool CanParse(string declaration) => NumberRegex.IsMatch(declaration);

        public override object ParseValue(string declaration) => float.Parse(declaration, CultureInfo.InvariantCulture);
    }

    public class RefSetParam : DeclarativeParam
    {
        public RefSetParam(string name) : base(name)
        {
        }

        /// <summary>
        /// Group 1 is the kind and group 2 the ids separated by "/", or "*" in first place.
        /// Example: "planet.earth/ice" gives kind "planet" with ids earth and ice.
        /// </summary>
        private static readonly Regex RSet = new Regex(@"^(\w+).((\w+|\*)(/\w+)*)$");

        public override bool CanParse(string declaration) => RSet.IsMatch(declaration);

        public override object ParseValue(string declaration)
        {
            var match = RSet.Match(declaration);
            var kind = match.Groups[1].Value;
            var ids = match.Groups[2].Value.Split('/');
            return new RefSet(kind, ids);
        }
    }

    public class ResourceListParam : DeclarativeParam
    {
        public ResourceListParam(string name) : base(name)
        {
        }

        /// <summary>
        /// Any text passes; the spec string is only interpreted by Resource.ParseSpecString in
        /// ParseValue, and ToList fixes the result as a list.
        /// </summary>
        public override bool CanParse(string declaration) => true;

        public override object ParseValue(string declaration) =>
            Resource.ParseSpecString(declaration).ToList();
    }

    public class RefSet
    {
        private string _refKind;
        private string[] _refIds;

        public RefSet(string refKind, params string[] refIds)
        {
            _refKind = refKind;
            _refIds = refIds;
        }

        public string Kind => _refKind;

        public IEnumerable<string> Ids() => _refIds;

        public IEnumerable<string> References()
        {
            foreach (var id in _refIds) yield return _refKind + "." + id;
        }

        /// <summary>
        /// Only a single "*" id counts as a wildcard; "*" followed by other ids does not.
        /// </summary>
        public bool IsWildcard => _refIds.Length == 1 && _refIds[0] == "*";

        public string LUsedAsContext
        {
            get
            {
                // The planet and structure kinds get localized text; any other kind, or an id
                // missing from the lookup, falls back to "kind:id1/id2".
                string narrow = null;
                switch (Kind)
                {
                    case "planet":
                        narrow = LocalizedList(StackedDataDriven<PlanetKind>.All, PlanetKind.LInContextOf,
                            PlanetKind.LInAllContexts);
                        break;
                    case "structure":
                        // An asteroid id returns the fixed asteroid text before any lookup, even
                        // alongside other ids.
                        if (Ids().Contains("asteroid"))
                        {
                            return Localizations.Localization.L("structure.asteroid.context", "on *asteroids*.");
                        }
                        narrow = LocalizedList(StackedDataDriven<StructureKind>.All, StructureKind.LInContextOf,
                            StructureKind.LInAllContexts);
                        break;
                }

                return narrow ?? $"{_refKind}:{_refIds.JoinToString("/")}";
            }
        }

        private string LocalizedList<T>(IReadOnlyDictionary<string, T> dictionary, System.Func<IEnumerable<T>, string> listFn,
            System.Func<string> wildcardFn)
        {
            if (IsWildcard)
            {
                return wildcardFn.Invoke();
            }

            try
            {
                // A missing id throws KeyNotFoundException from the indexer; returning null hands
                // the caller its fallback.
                var foundDescs = _refIds.Select(id => dictionary[id]).ToList();
                return listFn.Invoke(foundDescs);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }
    }
}
