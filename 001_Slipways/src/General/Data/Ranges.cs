/*
 * Numeric ranges for game data. FloatRange holds two floats, is parsed from text like "(0.5;2)",
 * and draws uniform or bell-shaped random values between them. IntRange holds nullable integer
 * bounds, where null means that side is open. It answers membership, overlap and distance-to-bound
 * questions, intersects and clamps, draws random integers from closed ranges, and converts to and
 * from text like "2-4", "3+" and "4-".
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Slipways.General.Data
{
    public class FloatRange
    {
        public float LowEnd { get; }
        public float HighEnd { get; }

        public FloatRange(float lowEnd, float highEnd)
        {
            LowEnd = lowEnd;
            HighEnd = highEnd;
        }

        private static readonly Regex RRange = new Regex(@"^\(([0-9.-]+);([0-9.-]+)\)$");

        public static bool CanParse(string str) => RRange.Match(str).Success;

        public static FloatRange FromString(string definition)
        {
            var match = RRange.Match(definition);
            if (!match.Success) throw new ArgumentException($"Not a valid normal range definition: '{definition}'");
            // Invariant culture makes "." the decimal separator whatever the system locale is.
            var low = float.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
            var high = float.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture);
            return new FloatRange(low, high);
        }

        public float UniformInRange()
        {
            return Meve.Randomizing.Randomness.Float(LowEnd, HighEnd);
        }

        public float NormallyDistributedInRange()
        {
            var u1 = Meve.Randomizing.Randomness.Float(1f);
            var u2 = Meve.Randomizing.Randomness.Float(2f);
            var z0 = Mathf.Sqrt(-2.0f * Mathf.Log(u1));
            var z1 = 2 * Mathf.PI * u2;
            // The Box-Muller-style product z0*cos(z1) is scaled by 0.25 and centered on 0.5;
            // Mathf.Lerp clamps its t to [0,1], so any product beyond ±2 lands exactly on an end.
            // Example: a product of 1 gives t = 0.75, which for (10;20) returns 17.5.
            var deviation = 0.5f + z0 * Mathf.Cos(z1) * 0.25f;
            return Mathf.Lerp(LowEnd, HighEnd, deviation);
        }
    }

    public struct IntRange
    {
        private int? _low;
        private int? _high;

        public int? LowEnd => _low;
        public int? HighEnd => _high;

        public IntRange(int? low, int? high)
        {
            _low = low;
            _high = high;
        }

        public static IntRange Exactly(int number) => new IntRange(number, number);
        public static IntRange Between(int low, int high) => new IntRange(low, high);
        public static IntRange AtLeast(int low) => new IntRange(low, null);
        public static IntRange AtMost(int high) => new IntRange(null, high);

        public bool OpenHigh => _high == null;
        public bool OpenLow => _low == null;

        /// <summary>
        /// A null bound is skipped, so an open side accepts any value; both bounds are inclusive.
        /// </summary>
        public bool Contains(int value)
        {
            if (_low != null)
            {
                if (value < _low) return false;
            }

            if (_high != null)
            {
                if (value > _high) return false;
            }

            return true;
        }

        /// <summary>
        /// Two ranges overlap when some finite bound of either lies inside the other. Example: 3+
        /// and 5+ overlap because 5 lies in 3+, while 3+ and 1- do not. Two fully open ranges have
        /// no bound to test, hence the final check.
        /// </summary>
        public bool Overlaps(IntRange other)
        {
            if (other._low != null)
                if (Contains(other._low.Value))
                    return true;
            if (other._high != null)
                if (Contains(other._high.Value))
                    return true;

            if (_low != null)
                if (other.Contains(_low.Value))
                    return true;
            if (_high != null)
                if (other.Contains(_high.Value))
                    return true;

            if (_low == null && _high == null && other._low == null && other._high == null)
                return true;
            return false;
        }

        /// <summary>
        /// Distance below the low bound, 0 when inside or open below; for 2-4, Shortfall(0) is 2
        /// and Excess(7) is 3.
        /// </summary>
        public int Shortfall(int value)
        {
            if (_low != null) return Math.Max(_low.Value - value, 0);
            return 0;
        }

        public int Excess(int value)
        {
            if (_high != null) return Math.Max(value - _high.Value, 0);
            return 0;
        }

        public bool NumberIsBelow(int value) => Shortfall(value) > 0;
        public bool NumberIsAbove(int value) => Excess(value) > 0;

        public int RandomNumber(Meve.Randomizing.IRNG rng = null)
        {
            // Open ranges throw rather than picking a bound; a default RNG is used when none is
            // given.
            if (_low == null || _high == null)
                throw new InvalidOperationException($"Cannot pick numbers from an open range: {this}.");
            rng = rng ?? Meve.Randomizing.Randomness.DefaultRNG();
            return Meve.Randomizing.Randomness.Int(rng, _low.Value, _high.Value + 1);
        }

        /// <summary>
        /// Intersects with otherRange: each bound is replaced by the other's when that one is
        /// tighter or this side is open. Example: 1+ clamped to 3-5 gives 3-5. Disjoint ranges give
        /// a low above the high, e.g. 7-9 clamped to 1-5 gives 7-5, which Contains rejects for
        /// every value.
        /// </summary>
        public IntRange ClampedTo(IntRange otherRange)
        {
            var low = _low;
            var high = _high;
            if (otherRange._low != null)
            {
                if (low == null || low.Value < otherRange._low.Value) low = otherRange._low;
            }

            if (otherRange._high != null)
            {
                if (high == null || high.Value > otherRange._high.Value) high = otherRange._high;
            }

            return new IntRange(low, high);
        }

        public int Clamp(int value)
        {
            if (_low != null)
            {
                if (value < _low) value = _low.Value;
            }

            // The low bound is applied first, so if low exceeds high the result is high.
            if (_high != null)
            {
                if (value > _high) value = _high.Value;
            }

            return value;
        }

        public static implicit operator IntRange((int first, int second) tuple) => new IntRange(tuple.first, tuple.second);

        public static implicit operator IntRange((int? first, int? second) tuple) => new IntRange(tuple.first, tuple.second);


        private static readonly Regex RClosedRange = new Regex(@"^\s*(\d+)-(\d+)\s*$");
        private static readonly Regex ROpenRange = new Regex(@"^\s*(\d+)([-+])\s*$");

        /// <summary>
        /// Only non-negative digits are accepted, with optional surrounding whitespace; "+" after a
        /// number means at least, "-" means at most. Anything else throws FormatException.
        /// </summary>
        public static IntRange Parse(string str)
        {
            var closedMatch = RClosedRange.Match(str);
            if (closedMatch.Success)
            {
                var low = Int32.Parse(closedMatch.Groups[1].Value);
                var high = Int32.Parse(closedMatch.Groups[2].Value);
                return IntRange.Between(low, high);
            }

            var openMatch = ROpenRange.Match(str);
            if (openMatch.Success)
            {
                var bound = Int32.Parse(openMatch.Groups[1].Value);
                if (openMatch.Groups[2].Value == "+") return IntRange.AtLeast(bound);
                return IntRange.AtMost(bound);
            }

            throw new FormatException(
                $"'{str}' does not specify a correct integer range, it must be formatted like: '2-4', '3+', '4-'.");
        }

        public override string ToString()
        {
            if (_low != null && _high != null)
            {
                if (_low != _high) return $"{_low}-{_high}";
                // Equal bounds print as a single number, e.g. Exactly(3) gives "3".
                return _low.ToString();
            }
            if (_low != null) return $"{_low}+";
            if (_high != null) return $"{_high}-";
            return "?";
        }
    }
}
