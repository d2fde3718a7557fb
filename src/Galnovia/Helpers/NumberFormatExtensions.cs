using System;
using System.Globalization;

namespace Galnovia.Helpers {

    /// <summary>
    /// Short number labels: values of more than the given digits are divided by 1000 per step and
    /// get the matching suffix, e.g. 12345 with "0.#", 3 digits and {"K", "M"} gives "12.3K".
    /// </summary>
    public static class NumberFormatExtensions {

        public static string ToStringWithSuffixArray(this double value, string[] suffixes, string format = "0", int digits = 3) {
            double limit = Math.Pow(10, digits);
            int suffix = -1;
            while (suffix < suffixes.Length - 1 && Math.Abs(value) >= limit) {
                value /= 1000d;
                suffix++;
            }

            string text = value.ToString(format, CultureInfo.InvariantCulture);
            return suffix < 0 ? text : text + suffixes[suffix];
        }

        public static string ToStringWithSuffixArray(this int value, string[] suffixes, string format = "0", int digits = 3) {
            return ((double)value).ToStringWithSuffixArray(suffixes, format, digits);
        }
    }
}
