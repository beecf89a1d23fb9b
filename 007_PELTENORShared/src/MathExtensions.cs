using System;

namespace PELTENOR.Shared
{
    /// <summary>
    /// Provides extension methods for numerical types to simplify mathematical operations.
    /// </summary>
    public static class MathExtensions
    {
        /// <summary>
        /// Truncates the value to the specified number of decimal places without rounding.
        /// </summary>
        /// <param name="value">The double value to be truncated.</param>
        /// <param name="decimals">The number of decimal places to preserve.</param>
        /// <returns>A double truncated to the specified decimal precision.</returns>
        /// <example>
        /// double val = 3.14159;
        /// double result = val.Truncate(2); // returns 3.14
        /// </example>
        public static double Truncate(this double value, int decimals)
        {
            // Negative decimals would be accepted by Math.Pow, so they are rejected explicitly.
            if (decimals < 0)
                throw new ArgumentOutOfRangeException(nameof(decimals), "Decimals must be non-negative.");

            double factor = Math.Pow(10, decimals);
            try
            {
                // Decimal keeps a double's 15 significant digits, so 0.29 * 100 is exactly 29 there
                // (in binary it is 28.999999999999996, which would truncate to 0.28).
                return (double)(Math.Truncate((decimal)value * (decimal)factor) / (decimal)factor);
            }
            catch (OverflowException)
            {
                // NaN, infinities and values beyond decimal's range stay in binary.
                return Math.Truncate(value * factor) / factor;
            }
        }
    }
}
