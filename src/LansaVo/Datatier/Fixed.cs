/*
 * Fixed-point arithmetic helpers that store a double as a long scaled by 10000 (four decimal
 * places). Scale rounds half to even, Unscale converts back, and Format prints with truncated
 * decimals. The long overload of Format passes through Unscale into the double overload, and Add
 * sums values that already share the scale.
 */
using System;
using System.Globalization;

namespace LansaVo.Datatier
{
    public static class Fixed
    {
        /// <summary>
        /// Number of fractional digits, matching the four zeros of scale; IntFrac pads its fraction
        /// to this width.
        /// </summary>
        const int ScaleLength = 4;
        const long scale = 10000L;
        public const long Null = 1 << 30, Zero = 0;
        /// <summary>
        /// Values on the same scale add directly without rescaling; an empty call gives 0.
        /// </summary>
        public static long Add(params long[] args)
        {
            if (args.Length == 0)
            {
                return 0;
            }
            long r = 0;
            foreach (var a in args)
            {
                r += a;
            }
            return r;
        }
        public class IntFrac
        {
            public bool Neg;
            public double? Int = 0, Frac = 0;
            public override bool Equals(object other)
            {
                var t = other as IntFrac;
                return t != null && Neg == t.Neg && Int == t.Int && Frac == t.Frac;
            }
            public override int GetHashCode()
            {
                return HashCode.Combine(Neg, Int, Frac);
            }
            public override string ToString()
            {
                // Joins the sign, Int and Frac with no separator, with Frac left-padded with zeros
                // to ScaleLength digits; a null Int or Frac adds nothing to the string.
                return (Neg ? "-" : "") + Int + Frac?.ToString().PadLeft(ScaleLength, '0');
            }
        }
        static int GetSign(double f)
        {
            if (f == 0)
            {
                return 0;
            }
            else if (f < 0)
            {
                return -1;
            }
            return 1;
        }
        /// <summary>
        /// Rounds to the nearest integer and sends exact halves to the even neighbour, working on
        /// the absolute value and then reapplying the sign. For example, 2.5 gives 2, 3.5 gives 4
        /// (floor 3 is odd, so it takes the ceiling), -2.5 gives -2, and 2.6 takes the first branch
        /// and gives 3.
        /// </summary>
        static long RoundEven(double f)
        {
            int sgn = GetSign(f);
            double af = Math.Abs(f);
            double fl = Math.Floor(af);
            double frac = af - fl;
            if (frac != 0.5)
            {
                return (long)(Math.Floor(af + 0.5) * sgn);
            }
            if (fl % 2 == 1)
            {
                return (long)(Math.Ceiling(af) * sgn);
            }
            return (long)(fl * sgn);
        }
        public static long Scale(double d)
        {
            // For example 1.5 becomes 15000; any digits past the fourth decimal are rounded by
            // RoundEven.
            return RoundEven(d * scale);
        }
        public static double Unscale(long f)
        {
            return f / (double)scale;
        }
        public static string Format(double d, int decimalCount)
        {
            // Uses up to 15 fractional digits in invariant culture, so '.' is always the
            // separator. Extra digits are cut, not rounded: 12.3456 with 2 gives 12.34, 5 with 2
            // gives 5.00, 1.5 with 3 gives 1.500, and any value with 0 gives only the integer
            // part.
            var split = d.ToString("0.###############", CultureInfo.InvariantCulture).Split('.');
            var len = split.Length;
            if (len == 0)
            {
                return "";
            }
            else if (decimalCount == 0)
            {
                return split[0];
            }
            else if (len == 1)
            {
                return split[0] + "." + new string('0', decimalCount);
            }
            else if (len == 2)
            {
                var diff = decimalCount - split[1].Length;
                diff = diff < 0 ? 0 : diff;
                return split[0] + "." + (split[1].Length > decimalCount ? split[1].Substring(0, decimalCount) : split[1] + new string('0', diff));
            }
            return "";
        }
        public static string Format(long f, int maxDecimals)
        {
            return Format(Unscale(f), maxDecimals);
        }
    }
}
