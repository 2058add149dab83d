/*
 * Holds one static, Monday-first list of the seven days with localized names, and converts between
 * System.DayOfWeek values and the entries of that list. Converting to a view model returns the
 * shared entry rather than a new object, so entries compare equal by reference across callers.
 */
using Ru.SYRELIN.Localization;
using System;
using System.Collections.ObjectModel;

namespace Elvedex.SYRELIN.Application.ViewModel.Scheduler
{
    public class DayHelper
    {
        /// <summary>
        /// The names are read once, when the type is first used, and stay as read.
        /// </summary>
        private static readonly ObservableCollection<DayOfWeekViewModel> Days = new ObservableCollection<DayOfWeekViewModel>()
        {
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Monday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Monday
            },
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Tuesday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Tuesday
            },
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Wednesday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Wednesday
            },
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Thursday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Thursday
            },
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Friday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Friday
            },
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Saturday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Saturday
            },
            new DayOfWeekViewModel
            {
                DayOfWeek = DayOfWeek.Sunday,
                Name = Ru.SYRELIN.Localization.Properties.Resources.Sunday
            }
        };

        /// <summary>
        /// Returns the list itself, not a copy: adding, removing or reordering through it affects
        /// every caller and the fixed indexes used by ConvertFromDayWeek.
        /// </summary>
        public static ObservableCollection<DayOfWeekViewModel> GetDays()
        {
            return Days;
        }

        public static DayOfWeekViewModel ConvertFromDayWeek(DayOfWeek dayOfWeek)
        {
            // Indexes follow the list's Monday-first order, not the enum's numbering where Sunday
            // is 0. Sunday therefore maps to index 6, and Monday, value 1, maps to index 0.
            switch (dayOfWeek)
            {
                case DayOfWeek.Monday:
                    return GetDays()[0];
                case DayOfWeek.Tuesday:
                    return GetDays()[1];
                case DayOfWeek.Wednesday:
                    return GetDays()[2];
                case DayOfWeek.Thursday:
                    return GetDays()[3];
                case DayOfWeek.Friday:
                    return GetDays()[4];
                case DayOfWeek.Saturday:
                    return GetDays()[5];
                case DayOfWeek.Sunday:
                    return GetDays()[6];
                // Reached only for values outside the seven named days, such as an int cast to
                // DayOfWeek; the message is the localized text followed by the value.
                default:
                    throw new Exception($"{Ru.SYRELIN.Localization.Properties.Resources.InvalidDayOfWeek} {dayOfWeek}");
            }
        }

        public static DayOfWeek ConvertToDayWeek(DayOfWeekViewModel dayOfWeek)
        {
            // A null argument throws NullReferenceException here. Each named day maps to the same
            // System.DayOfWeek value, and the default message embeds the view model itself.
            switch (dayOfWeek.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    return System.DayOfWeek.Monday;
                case DayOfWeek.Tuesday:
                    return System.DayOfWeek.Tuesday;
                case DayOfWeek.Wednesday:
                    return System.DayOfWeek.Wednesday;
                case DayOfWeek.Thursday:
                    return System.DayOfWeek.Thursday;
                case DayOfWeek.Friday:
                    return System.DayOfWeek.Friday;
                case DayOfWeek.Saturday:
                    return System.DayOfWeek.Saturday;
                case DayOfWeek.Sunday:
                    return System.DayOfWeek.Sunday;
                default:
                    throw new Exception($"{Ru.SYRELIN.Localization.Properties.Resources.InvalidDayOfWeek} {dayOfWeek}");
            }
        }
    }
}
