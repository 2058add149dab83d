/*
 * Compares doubles after rounding, and parses text to a double by trying several cultures in turn.
 */
using System;
using System.Globalization;

namespace Elvedex.SYRELIN.Common.Extensions
{
    public static class DoubleExtension
    {
        public static bool IsRoundedDoubleEquals(this double firstDouble, double secondDouble, int digits)
        {
            // Both values are rounded half away from zero, so with one digit 1.25 and 1.3 both
            // become 1.3 and compare equal.
            var roundedFirstDouble = Math.Round(firstDouble, digits, MidpointRounding.AwayFromZero);
            var roundedSecondDouble = Math.Round(secondDouble, digits, MidpointRounding.AwayFromZero);

            return roundedSecondDouble == roundedFirstDouble;
        }

        public static double ParsetWithInvariantCulture(string value, double defaultValue = 0.0)
        {
            double result;
            
            bool res = TryParseWithInvariantCulture(value, out result);

            return res ? result : defaultValue;
        }

        public static bool TryParseWithInvariantCulture(string value, out double result)
        {
            // The first culture that parses wins, so "1,5" gives 1.5 under a comma-decimal current
            // culture but 15 if en-US is reached.
            return double.TryParse(value, NumberStyles.Any, CultureInfo.CurrentCulture, out result) ||
                   double.TryParse(value, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out result) ||
                   double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result);
        }
    }
}
