using System.Globalization;

namespace Elvedex.Common
{
    /// <summary>
    /// Расширения строк
    /// </summary>
    public static class StringExtention
    {
        /// <summary>
        /// Число из текста с точкой или запятой в качестве разделителя, независимо от культуры;
        /// не число даёт исключение
        /// </summary>
        public static double ToDouble(this string value)
        {
            return double.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Число из текста с точкой или запятой в качестве разделителя, независимо от культуры;
        /// не число даёт исключение
        /// </summary>
        public static decimal ToDecimal(this string value)
        {
            return decimal.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
