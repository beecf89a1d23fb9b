using System.Globalization;

namespace PELTENOR.Shared
{
    public static class ParseExtensions
    {
        /// <summary>
        /// Attempts to parse a string into a double using both the current culture
        /// and the invariant culture. Supports thousands separators and decimal separators.
        /// </summary>
        /// <param name="value">The string to parse.</param>
        /// <param name="result">When this method returns, contains the parsed double value if successful; otherwise, 0.</param>
        /// <returns>True if parsing succeeded using either culture; otherwise, false.</returns>
        public static bool TryParseDouble(this string value, out double result)
        {
            // result is 0 on every failure path, including when both parse attempts fail.
            result = 0;

            if (string.IsNullOrWhiteSpace(value)) return false;

            const NumberStyles styles =
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowThousands |
                NumberStyles.AllowExponent;

            value = value.Trim();

            // 1) Try current culture (e.g., en-US or sv-SE)
            if (double.TryParse(value, styles, CultureInfo.CurrentCulture, out result)) return true;

            // 2) Fallback to invariant (e.g., "." decimal + "," thousands)
            if (double.TryParse(value, styles, CultureInfo.InvariantCulture, out result)) return true;

            return false;
        }

        /// <summary>
        /// Attempts to convert an object to a double.
        /// Handles common numeric types, database nulls, and parseable strings.
        /// </summary>
        public static bool TryConvertToDouble(this object value, out double result)
        {
            result = 0;

            // DBNull counts as no value, like null.
            if (value == null || value == System.DBNull.Value) return false;

            // Fast-path for common types
            if (value is double d) { result = d; return true; }
            if (value is float f) { result = f; return true; }
            if (value is decimal dec) { result = (double)dec; return true; }
            if (value is byte || value is sbyte || value is short || value is ushort ||
                value is int   || value is uint   || value is long  || value is ulong)
            {
                // long and ulong values above 2^53 lose precision in the conversion to double.
                result = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                return true;
            }

            // Strings go through TryParseDouble
            if (value is string s)
                return s.TryParseDouble(out result);

            // Defensive fallback
            return false;
        }
    }
}
