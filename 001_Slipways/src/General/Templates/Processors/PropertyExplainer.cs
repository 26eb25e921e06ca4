/*
 * Rewrites three kinds of double-bracket markers in template text. Property names become localized
 * strings, a number with a property name becomes a value with its unit, and a signed amount with a
 * resource ID becomes colored delta text. Process runs the three regex passes in a fixed order,
 * and each pass works on the output of the one before. ProvideDefaults returns null, so
 * registering this processor adds no configuration options.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Meve.Worlds.Services;
using Slipways.General.Localizations;
using Slipways.Main.Things.Nodes.Products;
using UnityEngine;

namespace Slipways.General.Templates.Processors
{
    public class PropertyExplainer : Service, ITemplateProcessor
    {
        /// <summary>
        /// Matches "[[prop:name]]". The lazy group cannot contain "[", so a match never runs across
        /// into another marker.
        /// </summary>
        private static readonly Regex REmbeddedProperty = new Regex(@"\[\[prop:([^[]+?)\]\]");
        /// <summary>
        /// Matches "[[unit:-5:name]]", a signed integer followed by a property name.
        /// </summary>
        private static readonly Regex RValueWithUnit = new Regex(@"\[\[unit:(-?\d+):([^[]+?)\]\]");
        /// <summary>
        /// A change of a resource, named by its ID after the amount: "[[delta:-1$]]".
        /// </summary>
        private static readonly Regex RDelta = new Regex(@"\[\[delta:(-?\d+)([^[]+?)\]\]");
        
        public string LocalizedPropertyName(string propertyString) => ("prop." + propertyString).L();
        
        public string PropertyValue(string propertyString, float value)
        {
            // The lookup falls back to an empty string, so a property with no unit entry renders
            // as the bare number.
            var unitString = ("prop." + propertyString + ".unit").L("");
            // A unit that is itself a "unit." key is treated as pluralizable. The float is
            // truncated to int to pick the plural form.
            if (unitString.StartsWith("unit."))
                return Localization.Plural((int) value, unitString);
            
            // For example, value 5 with unit "%" gives "5%".
            return $"{value}{unitString}";
        }
        
        public IReadOnlyDictionary<string, object> ProvideDefaults() => null;

        public string Process(IReadOnlyDictionary<string, object> configuration, string input)
        {
            input = REmbeddedProperty.Replace(input, match => LocalizedPropertyName(match.Groups[1].Value));
            input = RValueWithUnit.Replace(input, match =>
            {
                // The regex guarantees digits, but int.Parse still throws OverflowException for
                // numbers outside the int range.
                var number = int.Parse(match.Groups[1].Value);
                return PropertyValue(match.Groups[2].Value, number);
            });
            // For "[[delta:-1$]]", group 1 is "-1" and group 2 is "$". The resource is looked up
            // by that ID in Resource.All.
            input = RDelta.Replace(input, match => ResourceText.Delta(Resource.All[match.Groups[2].Value], int.Parse(match.Groups[1].Value)));
            return input;
        }
    }
}
