using System;
using System.Text.RegularExpressions;

namespace PELTENOR.Shared
{
    /// <summary>
    /// Provides extension methods for <see cref="string"/> manipulation such as
    /// formatting, case-insensitive replacement, and numeric normalization.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Replaces all instances of a substring within a string using case-insensitive comparison.
        /// </summary>
        /// <param name="str">The source string.</param>
        /// <param name="oldValue">The substring to be replaced.</param>
        /// <param name="newValue">The replacement substring.</param>
        /// <returns>A new string with all matches replaced, ignoring case.</returns>
        public static string ReplaceIgnoreCase(this string str, string oldValue, string newValue)
        {
            // Treat null inputs as empty strings
            oldValue = oldValue ?? string.Empty;
            newValue = newValue ?? string.Empty;

            // "$" is doubled so the replacement is taken literally and not read as a regex group
            // reference; a null str makes Regex.Replace throw.
            return Regex.Replace(str, Regex.Escape(oldValue), newValue.Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Removes the "(Fixed)" or "(Calculated)" markers from a numeric limit string,
        /// adjusts decimal precision, and formats it according to the field's decimal rules.
        /// </summary>
        /// <param name="str">
        /// The input string to format (e.g. "1.2345 (Fixed)", "  75.0  (Calculated)").
        /// </param>
        /// <param name="fieldDecimalPlaces">
        /// The number of decimal places to use for formatting the numeric portion of the string.
        /// </param>
        /// <returns>
        /// A formatted limit string in the form "1.2345 (Fixed)", or "(Blank)" if the input is empty.
        /// </returns>
        public static string FormatLimitString(this string str, int fieldDecimalPlaces)
        {
            // Null, empty or whitespace input all give "(Blank)".
            if (string.IsNullOrWhiteSpace(str)) return "(Blank)";

            // Normalize input
            str = str.ToLowerInvariant().Trim();

            // Capture known suffix
            string textToAppend = str.EndsWith("(fixed)") ? " (Fixed)" :
                                  str.EndsWith("(calculated)") ? " (Calculated)" : string.Empty;

            // Remove suffixes from original string
            str = str.Replace("(fixed)", string.Empty).Replace("(calculated)", string.Empty).Trim();

            // Increase precision by one
            fieldDecimalPlaces++;

            // Parsing uses the current culture; on failure the stripped text is returned as is.
            if (decimal.TryParse(str, out decimal parsedNumber))
            {
                // With fieldDecimalPlaces 2 this uses F3, so "1.2345 (Fixed)" becomes "1.235
                // (Fixed)", rounded, not truncated.
                str = parsedNumber.ToString($"F{fieldDecimalPlaces}");
            }

            return str + textToAppend;
        }
    }
}
