/*
 * Holds a pair of time spans and converts them to and from a single "split*timeZoneSplit" string.
 * Instances come only from Parse.
 */
using System;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
    public class DeadlineSplit
    {
        private DeadlineSplit(TimeSpan split, TimeSpan timeZoneSplit)
        {
            Split = split;
            TimeZoneSplit = timeZoneSplit;
        }

        public TimeSpan Split { get; }

        public TimeSpan TimeZoneSplit { get; }

        /// <summary>
        /// Writes both spans in TimeSpan's default format, which TimeSpan.TryParse in Parse reads
        /// back.
        /// </summary>
        public static string ToString(TimeSpan split, TimeSpan timeZoneSplit)
        {
            return $"{split}*{timeZoneSplit}";
        }

        /// <summary>
        /// Returns null instead of throwing on null or empty input, a count of '*'-separated parts
        /// other than two, or a part that fails to parse. Example: "01:00:00*03:00:00" gives Split
        /// = 1 h and TimeZoneSplit = 3 h.
        /// </summary>
        public static DeadlineSplit Parse(string splitStr)
        {
            if (String.IsNullOrEmpty(splitStr))
            {
                return null;
            }

            var strParts = splitStr.Split('*');
            if (strParts.Length != 2)
            {
                return null;
            }

            if (!TimeSpan.TryParse(strParts[0], out var split))
            {
                return null;
            }

            if (!TimeSpan.TryParse(strParts[1], out var timeZoneSplit))
            {
                return null;
            }

            return new DeadlineSplit(split, timeZoneSplit);
        }
    }
}
