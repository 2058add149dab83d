// Stand-in for FastReport (Utils.Res): keeps the locale file the program loads; the stand-in shows no localised text.
using System;
using System.IO;

namespace FastReport.Utils
{
    public static class Res
    {
        /// <summary>Text of the last loaded locale file.</summary>
        private static string _locale;

        public static void LoadLocale(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            using (var reader = new StreamReader(stream))
            {
                _locale = reader.ReadToEnd();
            }
        }
    }
}
