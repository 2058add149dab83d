/*
 * Formats time spans and dates for display, using the rounding option to decide which time parts
 * are shown.
 */
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.Utils;
using System;


namespace MelleRa.Windows.Controls.Gantt.Utils
{
    public class ToStringType
    {
        public static string FromTimeSpan(TimeSpan ts, RoundToOptions rt)
        {
            string s = string.Empty;

            s += ts.Days.ToString() + LocalizedStrings.GetLocalizedString("ShortDayString") + " ";

            // Days are always written, and each smaller part is added only while rt is below that
            // part's unit. If rt is below Day but not below Min, the result is the day count and
            // the two-digit hours, such as 1 and 02 with their localized suffixes, and minutes and
            // seconds are left out.
            if (rt < RoundToOptions.Day)
            {
                s += ts.Hours.ToString("00") + LocalizedStrings.GetLocalizedString("ShortHourString") + " ";
            }
            if (rt < RoundToOptions.Min)
            {
                s += ts.Minutes.ToString("00") + LocalizedStrings.GetLocalizedString("ShortMinuteString") + " ";
            }
            if (rt < RoundToOptions.Sec)
            {
                s += ts.Seconds.ToString("00") + LocalizedStrings.GetLocalizedString("ShortSecondsString");
            }

            return s;
        }

        public static string FromDateTime(DateTime dt, RoundToOptions rt)
        {
            // Day or coarser rounding shows only the short date of the current culture.
            if (rt >= RoundToOptions.Day)
            {
                return dt.ToString("d");
            }
            else
            {
                return dt.ToString();
            }
        }
    }
}
