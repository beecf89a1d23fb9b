/*
 * Searches a StringBuilder for a substring in place, character by character, with optional
 * invariant upper-casing.
 */
using System.Text;

namespace PELTENOR.Foundry.Core.Shared.Extensions;

public static class StringBuilderExtensions
{
    public static int IndexOf(this StringBuilder sb, string value, int startIndex, bool ignoreCase = true)
    {
        ArgumentNullException.ThrowIfNull(sb);
        if (startIndex < 0) return -1;
        value ??= string.Empty;
        // An empty or null value matches at startIndex, even when startIndex is past the end.
        if (value.Length == 0) return startIndex;
        int end = sb.Length - value.Length;
        // For example, with Length 5 and a value of length 2, end is 3, so a startIndex of 4
        // returns -1.
        if (startIndex > end) return -1;
        for (int i = startIndex; i <= end; i++)
        {
            bool match = true;
            for (int j = 0; j < value.Length; j++)
            {
                char c1 = sb[i + j];
                char c2 = value[j];
                match = ignoreCase ? char.ToUpperInvariant(c1) == char.ToUpperInvariant(c2) : c1 == c2;
                if (!match) break;
            }
            if (match) return i;
        }
        return -1;
    }
}
