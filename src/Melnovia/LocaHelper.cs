using System;
using System.Globalization;
using System.Text;

namespace Melnovia
{
    /// <summary>
    /// Text forms of times and numbers for the screens.
    /// </summary>
    public static class LocaHelper
    {
        /// <summary>
        /// How big numbers are shortened: preferred gives 1.5K, 2M, 3B, 4T, then 5aa, 5ab, ...;
        /// scientific gives 1.5e6. The remote "ExponentSystem" holds the index.
        /// </summary>
        public enum ExponentSystem
        {
            preferred,
            scientific
        }

        private static readonly string[] SUFFIXES = { string.Empty, "K", "M", "B", "T" };
        private static readonly int[] ROMAN_VALUES = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
        private static readonly string[] ROMAN_SYMBOLS = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// "m:ss" below an hour, otherwise "h:mm:ss"; hour always shows the hours, days puts the
        /// whole days in front ("2d 3:04:05"). Negative times get a leading "-".
        /// </summary>
        public static string AsTimeString(float seconds, bool hour = false, bool days = false)
        {
            if (seconds < 0)
            {
                return "-" + AsTimeString(-seconds, hour, days);
            }
            var total = (long)seconds;
            var d = days ? total / 86400 : 0;
            var h = total / 3600 - d * 24;
            var minutes = total / 60 % 60;
            var secs = (total % 60).ToString("00");
            var text = hour || h > 0 || d > 0 ? h + ":" + minutes.ToString("00") + ":" + secs : minutes + ":" + secs;
            return d > 0 ? d + "d " + text : text;
        }

        /// <summary>
        /// Below 1000^fullGroups the number is written out ("123,456"; money whole, other values
        /// with up to digits decimals), above it is shortened by the system with digits decimals
        /// ("1.5M", "2.3e9"). round rounds the shown digits, otherwise they are cut; forcePercent
        /// appends "%", showSign puts "+" before positive values.
        /// </summary>
        public static string AsExponentialString(this double value, bool isMoney, ExponentSystem system, bool forcePercent = false, int fullGroups = 2, int digits = 1, bool round = true, bool showSign = false)
        {
            var abs = Math.Abs(value);
            var format = digits > 0 ? "0." + new string('#', digits) : "0";
            string text;
            if (abs < Math.Pow(1000, fullGroups))
            {
                text = cut(abs, isMoney ? 0 : digits, round).ToString("#,0" + (isMoney ? string.Empty : format.Substring(1)), CultureInfo.InvariantCulture);
            }
            else if (system == ExponentSystem.scientific)
            {
                var exponent = (int)Math.Floor(Math.Log10(abs));
                var mantissa = cut(abs / Math.Pow(10, exponent), digits, round);
                if (mantissa >= 10)
                {
                    mantissa /= 10;
                    exponent++;
                }
                text = mantissa.ToString(format, CultureInfo.InvariantCulture) + "e" + exponent;
            }
            else
            {
                var group = (int)Math.Floor(Math.Log10(abs) / 3);
                var mantissa = cut(abs / Math.Pow(1000, group), digits, round);
                if (mantissa >= 1000)
                {
                    mantissa /= 1000;
                    group++;
                }
                text = mantissa.ToString(format, CultureInfo.InvariantCulture) + suffix(group);
            }
            return (value < 0 ? "-" : showSign ? "+" : string.Empty) + text + (forcePercent ? "%" : string.Empty);
        }

        public static string ToRomanFormat(this double value)
        {
            var number = (int)value;
            var roman = new StringBuilder();
            for (var i = 0; i < ROMAN_VALUES.Length; i++)
            {
                while (number >= ROMAN_VALUES[i])
                {
                    roman.Append(ROMAN_SYMBOLS[i]);
                    number -= ROMAN_VALUES[i];
                }
            }
            return roman.ToString();
        }

        private static double cut(double value, int digits, bool round)
        {
            var factor = Math.Pow(10, digits);
            return (round ? Math.Round(value * factor) : Math.Floor(value * factor)) / factor;
        }

        /// <summary>
        /// K, M, B, T for groups 1-4, then two letters: group 5 is "aa", 6 "ab", 31 "ba".
        /// </summary>
        private static string suffix(int group)
        {
            if (group < SUFFIXES.Length)
            {
                return SUFFIXES[group];
            }
            var n = group - SUFFIXES.Length;
            return new string(new[] { (char)('a' + n / 26), (char)('a' + n % 26) });
        }
    }
}
