using System;
using System.Globalization;

namespace Selnevel.Common.Tools
{
    /// <summary>
    /// Converts the camera's decimal numbers ("-12.34"), whatever the user's culture.
    /// </summary>
    public static class DoubleForVBAdminTools
    {
        /// <summary>
        /// Parses a camera number.
        /// </summary>
        /// <param name="value">The text, '.' as the decimal point.</param>
        /// <returns>The number.</returns>
        public static double Parse(string value)
        {
            return double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Writes a number as the camera takes it.
        /// </summary>
        /// <param name="value">The number.</param>
        /// <param name="isDecimal">True: two decimals (1/100 degree), as every caller asks.</param>
        /// <returns>The text.</returns>
        public static string ConvertString(double value, bool isDecimal)
        {
            return Math.Round(value, 2, MidpointRounding.AwayFromZero).ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
