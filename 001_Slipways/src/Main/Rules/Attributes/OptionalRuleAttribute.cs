using System;
using Slipways.Main.Rules;
using Slipways.Main.Scripts.Attributes;

namespace Slipways.Main.Rules.Attributes
{
    /// <summary>Assignable rules are features that can be optionally used by mods.</summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class OptionalRuleAttribute : Attribute
    {
    }
}
