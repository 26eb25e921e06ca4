using System;
using Slipways.Main.Scripts.Attributes;

namespace Slipways.Main.Rules.Attributes
{
    /// <summary>Marks a place to find <see cref="OptionalRuleAttribute"/>s.</summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class RuleListAttribute : Attribute
    {
        /// <summary>The prefix used to find rules. It's a flavor text indicating what the rules are used for.</summary>
        public string Prefix { get; set; }
    }
}
