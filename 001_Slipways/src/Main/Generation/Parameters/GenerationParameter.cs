/*
 * Represents a named generation setting whose string form is interpreted once, at construction,
 * into a Color, a FloatRange, a float or a plain string. The parameter can push itself onto the
 * Material property derived from the last dot-separated segment of its name. The first segment
 * scopes it, so SetAll can apply only the parameters meant for one material (for example
 * "terrain") plus the unscoped ones.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Meve.Extensions;
using Slipways.General.Data;
using Slipways.Main.Things.Planets;
using UnityEngine;

namespace Slipways.Main.Generation.Parameters
{
	public class GenerationParameter
	{
		public string Name { get; }

		/// <summary>
		/// Uninterpreted, e.g. in case of ranges retains the format 'x:y'.
		/// </summary>
		public string StringValue { get; }
		
		public object Value { get; }

		/// <summary>
		/// Group 2 is the text after the last dot, or the whole name if there is no dot: "a.b.c"
		/// gives "c".
		/// </summary>
		private static readonly Regex RLastSegment = new Regex(@"(^|\.)([^.]+)$");
		/// <summary>
		/// Takes only the first segment: "a.b.c" has prefix "a", and "coverage" has no match, so
		/// its prefix is "".
		/// </summary>
		private static readonly Regex RPrefix = new Regex(@"^([^.]+)\.");

		/// <summary>
		/// Scope separated by dots, "terrain.coverage" scopes to "terrain", for example.
		/// </summary>
		public string Prefix
		{
			get
			{
				var match = RPrefix.Match(Name);
				if (!match.Success)
				{
					return "";
				}

				return match.Groups[1].Value;
			}
		}

		public string LastNameSegment => RLastSegment.Match(Name).Groups[2].Value;
		/// <summary>
		/// "terrain.coverage" targets "_" followed by CapitalizeFirst("coverage").
		/// </summary>
		public string ReferencedMaterialProperty => "_" + LastNameSegment.CapitalizeFirst();

		public GenerationParameter(string name, string stringValue)
		{
			Name = name;
			StringValue = stringValue;
			Value = Resolve(StringValue);
		}

		/// <summary>
		/// Skips Resolve, so Value keeps its runtime type; this is how a Vector2 reaches SetOn,
		/// because Resolve never produces one. value must not be null, since ToString is called on
		/// it.
		/// </summary>
		public GenerationParameter(string name, object value)
		{
			Name = name;
			Value = value;
			StringValue = value.ToString();
		}

		public void SetOn(Material material)
		{
			switch (Value)
			{
				case FloatRange range:
					// The range is sampled through UniformInRange on every SetOn call, so two
					// materials can receive different values from the same parameter.
					var lineValue = range.UniformInRange();
					material.SetFloat(ReferencedMaterialProperty, lineValue);
					break;

				case Color color:
					material.SetColor(ReferencedMaterialProperty, color);
					break;

				case float number:
					material.SetFloat(ReferencedMaterialProperty, number);
					break;

				case double number:
					material.SetFloat(ReferencedMaterialProperty, (float)number);
					break;

				case Vector2 v:
					material.SetVector(ReferencedMaterialProperty, v);
					break;

				// Values that stayed strings in Resolve end up here, so SetAll throws if a
				// string-valued parameter matches the prefix.
				default:
					throw new InvalidOperationException("Don't know how to set parameter values of type " + Value.GetType().Name + ".");
			}
		}

		public static void SetAll(System.Collections.Generic.IEnumerable<GenerationParameter> parameters,
			string withPrefix, Material ontoMaterial, bool includePrefixless = true)
		{
			foreach (var p in parameters)
			{
				// With withPrefix "terrain", "terrain.x" and "x" are set but "main.x" is skipped;
				// pass includePrefixless false to drop "x".
				if (p.Prefix == withPrefix || (includePrefixless && p.Prefix == ""))
				{
					p.SetOn(ontoMaterial);
				}
			}
		}

		/// <summary>
		/// Tries the forms in order and the first one that accepts wins: "hsv(...)" becomes a
		/// Color, then the range form is tried, then a number like "2.5" becomes a float under
		/// invariant culture; anything else stays a string.
		/// </summary>
		private static object Resolve(string provided)
		{
			if (ColorParameter.CanParse(provided))
			{
				return ColorParameter.Parse(provided);
			}

			if (FloatRange.CanParse(provided))
			{
				return FloatRange.FromString(provided);
			}

			if (float.TryParse(provided, NumberStyles.Float, CultureInfo.InvariantCulture, out var f))
			{
				return f;
			}

			return provided;
		}
	}
}
