/*
 * Text helpers: trimming, with null or blank mapped to an empty string, and splitting on a whole
 * separator string compared ordinally.
 */
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Common.Extensions
{
    public static class StringExtension
    {
        public static string GetTrimmedNotNullString(this string source)
        {
            return !string.IsNullOrWhiteSpace(source) ? source.Trim() : string.Empty;
        }

        public static string[] Split(this string str, string separator = " ")
        {
            var rl = new List<string>();
            int oldi = 0, i = 0;

            // Each separator ends a piece and the rest after the last one is the final piece, so
            // "a  b" split on " " gives "a", "", "b"; an empty string gives an empty array.
            while (str.Length > 0 && i >= 0)
            {
                i = str.IndexOf(separator, oldi, StringComparison.Ordinal);

                if (i >= 0)
                {
                    rl.Add(str.Substring(oldi, i - oldi));
                    oldi = i + separator.Length;
                }
                else
                {
                    rl.Add(str.Substring(oldi, str.Length - oldi));
                }
            }

            return rl.ToArray();
        }
    }
}
