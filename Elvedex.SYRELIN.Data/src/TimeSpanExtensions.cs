/*
 * Turns durations into localized text and into fractional working days measured against a work
 * schedule. The public overloads use isParent to choose between the task's own Schedule and its
 * PlanShedule.Schedule, then delegate to private overloads. Those fall back to plain calendar days
 * when the schedule, the start or the duration is missing. GetDays walks forward from startTime to
 * the schedule's computed end and adds one day per work period the remaining hours fill, plus a
 * fraction for the last one. Day words follow a plural rule: a last digit of 1 gives Day, 2–4
 * gives Day2, and 11–19 and everything else give Days.
 */
using System;
using MelleRa.GanttControls.HierarchicalModel;
using Elvedex.SYRELIN.Common.Extensions;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Data
{
	public static class TimeSpanExtensions
	{
		public static readonly double SyrelinDurationAccurancy = 0.01;

		/// <summary>
		/// With inCalendarDays true whole calendar days are shown and hours are dropped; otherwise total hours
		/// are split into workdays of workHours each, e.g. 21 hours at 8 gives "2 days 5 hours".
		/// workHours of zero throws DivideByZeroException.
		/// </summary>
		public static string Format(this TimeSpan eff, bool inCalendarDays, int workHours)
		{
			// Days is the default word; the branches below replace it only for the Day and Day2
			// cases.
			var days = Ru.SYRELIN.Localization.Properties.Resources.Days;
			var hours = Ru.SYRELIN.Localization.Properties.Resources.Hour;

			int intValue = inCalendarDays ? (int) eff.TotalDays : ((int) eff.TotalHours)/workHours;
			int intHour = inCalendarDays ? 0 : ((int) eff.TotalHours)%workHours;

			int tenValue = intValue % 10;
			int hundValue = intValue % 100;
			// The teens are checked first, so 12 keeps Days although its last digit is 2, while 22
			// becomes Day2 and 21 becomes Day.
			if (hundValue > 10 && hundValue < 20)
			{
				days = Ru.SYRELIN.Localization.Properties.Resources.Days;
			}
			else if (tenValue == 1)
			{
				days = Ru.SYRELIN.Localization.Properties.Resources.Day;
			}
			else if (tenValue > 1 && tenValue < 5)
			{
				days = Ru.SYRELIN.Localization.Properties.Resources.Day2;
			}


			string value = String.Format("{0} {1}", intValue, days);
			// Zero hours are left out, and in calendar mode intHour is always 0, so no hour part
			// ever appears there.
			if (intHour > 0)
			{
				value += String.Format(" {0} {1}", intHour, hours);
			}
			return value;
		}

		public static string ConvertToFractialDays(this TimeSpan duration, DateTime startTime,
			WorkShedule workSchedule, bool isParent)
		{
			if (!isParent)
			{
				// Because of the null-conditional, a null workSchedule or PlanShedule gives a null
				// schedule, and the result falls back to calendar days.
				return ConvertToFractialDays(duration, startTime, workSchedule?.Schedule, workSchedule);
			}
			return ConvertToFractialDays(duration, startTime, workSchedule?.PlanShedule?.Schedule, workSchedule);
		}

		private static string ConvertToFractialDays(this TimeSpan duration, DateTime startTime,
			WorkTimeSchedule schedule, WorkShedule workShedule)
		{
			return ConvertDaysToString(ConvertToFractialWithoutDays(duration, startTime, schedule, workShedule));
		}


		/// <summary>
		/// workSchedule must be non-null here, and so must its PlanShedule when isParent is true,
		/// because both are dereferenced directly.
		/// </summary>
		public static double ConvertToFractialWithoutDays(this TimeSpan duration, DateTime startTime,
			WorkShedule workSchedule, bool isParent)
		{
			if (!isParent)
			{
				return ConvertToFractialWithoutDays(duration, startTime, workSchedule.Schedule, workSchedule);
			}
			return ConvertToFractialWithoutDays(duration, startTime, workSchedule.PlanShedule.Schedule, workSchedule);
		}

		private static double ConvertToFractialWithoutDays(this TimeSpan duration, DateTime startTime,
			WorkTimeSchedule schedule, WorkShedule workShedule)
		{
			double days = 0;
			// Fallback: 36 hours gives 1.5. DateTime.MinValue stands for "no start time".
			if (schedule == null || workShedule == null || startTime == DateTime.MinValue || duration == TimeSpan.Zero)
			{
				days = duration.TotalDays;
			}
			else
			{
				days = GetDays(duration, startTime, schedule, workShedule);
			}

			return days;
		}

		public static double GetDays(this TimeSpan duration, DateTime startTime, WorkTimeSchedule schedule, WorkShedule workShedule)
		{
			double result = 0;

			DateTime end = schedule.GetEnd(startTime, duration);

			//Начальное время в течение рабочего дня
			DateTime startDay = workShedule.GetWorkHours(startTime) < 17 ? startTime.RoundToDays().AddHours(8) : startTime.RoundToDays();
			// Hours already passed in the start day; the else branch below subtracts them from the
			// first working day only.
			double initialTime = (startTime - startDay).TotalHours;

			MelleRa.GanttControls.HierarchicalModel.WorkTimeScheduleProvider workTimeScheduleProvider =
										schedule.WorkTimeScheduleProvider;

			double realDuration = duration.TotalHours;

			// An aligned start counts whole days. With 8-hour days, 20 hours gives 1 + 1 + 4/8 =
			// 2.5. Days whose period is zero, such as days off, are skipped.
			if (startTime == startDay)
			{
				for (DateTime day = startTime; day <= end; day = day.AddDays(1))
				{
					var periodDuration = workTimeScheduleProvider(day).Duration;
					if (periodDuration != TimeSpan.Zero)
					{
						var hours = periodDuration.TotalHours;
						if (realDuration - hours >= 0)
						{
							result += 1;
							realDuration -= hours;
						}
						else
						{
							result += realDuration/hours;
							break;
						}
					}
				}
			}
			else
			{
				// Each step jumps to the next rounded day plus 24 hours, so the partial first day
				// is followed by whole days.
				for (DateTime day = startTime; day <= end; day = day.RoundToDays().AddHours(24))
				{
					var hours = workTimeScheduleProvider(day).Duration.TotalHours;
					if (hours > 0)
					{
						double currentResult;
						// Example: 8-hour days, start 2 hours in, 10 hours long. Day one counts
						// 6/8 = 0.75 and leaves 4 hours; day two counts 4/8 = 0.5, for 1.25 in
						// total. Once realDuration reaches 0, later days up to end add 0.
						if (realDuration >= hours - initialTime)
						{
							currentResult = hours - initialTime;
							result += currentResult/hours;
						}
						else
						{
							currentResult = realDuration;
							result += currentResult/hours;
						}

						initialTime = 0;
						realDuration -= currentResult;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Same whole-day counting without the start-of-day offset, stepping one calendar day at a
		/// time from startTime.
		/// </summary>
		public static double GetDays(this TimeSpan duration, DateTime startTime, WorkTimeSchedule schedule)
		{
			double result = 0;

			DateTime end = schedule.GetEnd(startTime, duration);


			MelleRa.GanttControls.HierarchicalModel.WorkTimeScheduleProvider workTimeScheduleProvider =
										schedule.WorkTimeScheduleProvider;

			double realDuration = duration.TotalHours;

			for (DateTime day = startTime; day <= end; day = day.AddDays(1))
			{
				var hours = workTimeScheduleProvider(day).Duration.TotalHours;
				if (realDuration - hours >= 0)
				{
					result += 1;
					realDuration -= hours;
				}
				else
				{
					result += realDuration/hours;
				}
			}

			return result;
		}

		/// <summary>
		/// Any fractional part of at least 0.01 uses Day2. The "0.##" format keeps at most two
		/// decimals, so 2.5 prints as "2.5" and 1.256 as "1.26". 1.004 counts as whole (0.4 &lt; 1)
		/// and prints as "1". The decimal separator follows the current culture.
		/// </summary>
		public static string ConvertDaysToString(double days)
		{
		    double tenValue = days%10;
			double hundValue = days%100;
			string dayWord = Math.Abs(days*100%100) >= 1 ? Ru.SYRELIN.Localization.Properties.Resources.Day2 :
				hundValue > 10 && hundValue < 20 ? Ru.SYRELIN.Localization.Properties.Resources.Days :
				tenValue == 1 ? Ru.SYRELIN.Localization.Properties.Resources.Day :
				tenValue > 1 && tenValue < 5 ? Ru.SYRELIN.Localization.Properties.Resources.Day2 : Ru.SYRELIN.Localization.Properties.Resources.Days;

		    return String.Format("{0:0.##} {1}", days, dayWord);
		}

		/// <summary>
		/// schedule is dereferenced directly, so it must be non-null, and so must its PlanShedule
		/// when isParent is true.
		/// </summary>
		public static string ConvertToDayHourMinutesString(this TimeSpan duration, DateTime startTime, WorkShedule schedule, double resourceUsage, bool isParent)
		{
			if (!isParent)
			{
				return ConvertToDayHourMinutesString(duration, startTime, schedule.Schedule, resourceUsage, schedule);
			}
			return ConvertToDayHourMinutesString(duration, startTime, schedule.PlanShedule.Schedule, resourceUsage, schedule);
		}

		private static string ConvertToDayHourMinutesString(this TimeSpan duration, DateTime startTime, WorkTimeSchedule schedule, double resourceUsage, WorkShedule workShedule)
		{
			double daysWithFraction = GetDays(duration, startTime, schedule, workShedule);

			double days = Math.Floor(daysWithFraction);
			double intPartOfFraction = daysWithFraction - days;

			DateTime end = schedule.GetEnd(startTime, duration);
			var workDay = schedule.WorkTimeScheduleProvider(end);

			// The fractional day is turned into hours using the work period of the day that
			// contains end, scaled by resourceUsage as a percentage. Example: 2.5 days, an 8-hour
			// end day and 50% usage gives 8 × 0.5 × 0.5 = 2 hours.
			double hours = (workDay.Duration.TotalHours * (resourceUsage / 100)) * intPartOfFraction;
			double intHours = Math.Floor(hours);
			// Example: 4.75 hours gives 4 whole hours and 45 minutes.
			double minutes = Math.Round((hours - intHours) * 60.0);

			// A zero result still gets a unit word instead of an empty string.
			if (days == 0 && intHours == 0 && minutes == 0)
			{
				return string.Format("0 {0}", Ru.SYRELIN.Localization.Properties.Resources.Days);
			}
			string result = string.Empty;

			if (days != 0)
			{
				result += ConvertDaysToString(days);
				if (intHours != 0 || minutes != 0)
				{
					result += " ";
				}
			}
			
			if (intHours != 0)
			{
				result += String.Format("{0} {1}", intHours, Ru.SYRELIN.Localization.Properties.Resources.Hour);
				if (minutes != 0)
				{
					result += " ";
				}
			}
			
			if (minutes != 0)
			{
				result += String.Format("{0} {1}", minutes, Ru.SYRELIN.Localization.Properties.Resources.Min);
			}

			return result;
		}

		public static string GetHoursMinutesString(this double hours)
		{
			int intHour = (int) hours;
			// The fraction's hundredths are scaled by 0.6 to get minutes: 1.5 gives 30 minutes and
			// 2.25 gives 15, so the result is "1 h 30 min"-style text.
			double minutes = Math.Round((hours*100%100)*0.6, MidpointRounding.AwayFromZero);

			// Less than one minute prints hours only; this also covers whole numbers such as 3.0.
			if (minutes < 1)
			{
				return String.Format("{0:f0} {1}", intHour, Ru.SYRELIN.Localization.Properties.Resources.Hour);
			}
            
			if (intHour == 0)
			{
				return string.Format("{0:f0} {1}", minutes, Ru.SYRELIN.Localization.Properties.Resources.Min);
			}
			

			return String.Format("{0} {2} {1:f0} {3}", intHour , minutes, Ru.SYRELIN.Localization.Properties.Resources.Hour, Ru.SYRELIN.Localization.Properties.Resources.Min);
		}

		/// <summary>
		/// Math.Floor drops the part below a second, rounding toward negative infinity: 1.7 s
		/// becomes 1 s and −1.2 s becomes −2 s.
		/// </summary>
		public static TimeSpan RoundToSeconds(this TimeSpan source)
		{
			try
			{
				return TimeSpan.FromSeconds(Math.Floor(source.TotalSeconds));
			}
			catch (OverflowException)
			{
			}
			// Reached only when TimeSpan.FromSeconds overflows; the input is then returned
			// unchanged.
			return source;
		}
	}
}
