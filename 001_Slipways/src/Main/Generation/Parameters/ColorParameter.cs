/*
 * Recognizes and converts color definitions written as hsv(h,s,v) into a Unity Color, with the hue
 * in degrees and saturation and value passed through unchanged.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Slipways.Main.Generation.Parameters
{
	public class ColorParameter
	{
		private static readonly Regex RColorHSV = new Regex(@"hsv\(([0-9.]+),([0-9.]+),([0-9.]+)\)");

		public static bool CanParse(string definition)
		{
			return RColorHSV.Match(definition).Success;
		}

		public static Color Parse(string definition)
		{
			// Parse expects CanParse to have succeeded; on a string that doesn't match, the groups
			// are empty and float.Parse throws.
			var result = RColorHSV.Match(definition);
			var h = float.Parse(result.Groups[1].Value, CultureInfo.InvariantCulture);
			var s = float.Parse(result.Groups[2].Value, CultureInfo.InvariantCulture);
			var v = float.Parse(result.Groups[3].Value, CultureInfo.InvariantCulture);
			// Hue is scaled from degrees to 0–1, so "hsv(180,0.5,1)" becomes HSVToRGB(0.5, 0.5,
			// 1).
			return UnityEngine.Color.HSVToRGB(h / 360f, s, v);
		}
	}
}
