/*
 * Describes the hours worked on one weekday and builds a default week of five 8-hour days followed
 * by a zero-hour weekend. Instances compare and hash by day and hours. Clone returns a new
 * instance with the same two values.
 */
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    public class WorkingDay : ICloneable
    {
        public static List<WorkingDay> CreateDefaultWorkingWeek()
        {
            // The list runs from Monday to Sunday, not in DayOfWeek's numeric order, where Sunday
            // is 0.
            return new List<WorkingDay>
            {
              new WorkingDay() { Day = DayOfWeek.Monday, WorkTime = 8},
                new WorkingDay() { Day = DayOfWeek.Tuesday, WorkTime = 8},
                new WorkingDay() { Day = DayOfWeek.Wednesday, WorkTime = 8},
                new WorkingDay() { Day = DayOfWeek.Thursday, WorkTime = 8},
                new WorkingDay() { Day = DayOfWeek.Friday, WorkTime = 8},
                new WorkingDay() { Day = DayOfWeek.Saturday, WorkTime = 0},
                new WorkingDay() { Day = DayOfWeek.Sunday, WorkTime = 0}
            };
        }

        public WorkingDay(DayOfWeek day, double time)
        {
            Day = day;
            WorkTime = time;
        }

        public WorkingDay()
        {

        }

        public DayOfWeek Day { get; set; }

        public  double WorkTime { get; set; }

       

        protected bool Equals(WorkingDay other)
        {
            // Hours are compared with exact double equality, so 8.0 and a computed 7.9999 count as
            // different.
            return Day == other.Day && WorkTime == other.WorkTime;
        }

       

        public override int GetHashCode()
        {
            // Example: Monday (1) with 8 hours gives 397 XOR the hash of 8.0.
            return ((int) Day*397 ^ WorkTime.GetHashCode()).GetHashCode();
        }

        public object Clone()
        {
            return new WorkingDay(Day, WorkTime);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((WorkingDay) obj);
        }


    }
}
