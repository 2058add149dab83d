/*
 * Holds a time span with a start, an end and an hour count, and keeps the start from ever falling
 * after the end. When a bound is set past the other bound, its setter moves the other bound to
 * match and raises PropertyChanged for the bound it moved. The hour count is clamped to 1–24.
 * Equality and hashing combine all three values.
 */
using System;
using System.ComponentModel;
using Elvedex.SYRELIN.Common.Extensions;

namespace Elvedex.SYRELIN.Data.Models.Shedule
{
    [Obsolete]
    public class Period : INotifyPropertyChanged
    {
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// This field stays 0 after the parameterless constructor, because only the Time setter
        /// clamps it to 1–24.
        /// </summary>
        private int _time;

        protected bool Equals(Period other)
        {
            return _startTime.Equals(other._startTime) && _endTime.Equals(other._endTime) && Time == other.Time;
        }

        public override int GetHashCode()
        {
            return (((_startTime.GetHashCode() * 397) ^ _endTime.GetHashCode()) * 397) ^ Time;
        }

        public Period()
        {
            // Both bounds start at midnight today, so the ordering checks in the setters begin
            // from an equal pair.
            StartTime = DateTime.Today;
            EndTime = DateTime.Today;
        }

        public Period(int time) : this()
        {
            Time = time;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public DateTime StartTime
        {
            get { return _startTime; }
            set
            {
                _startTime = value;
                // Example: with the end at 09:00, setting the start to 10:00 also moves the end to
                // 10:00, and only an EndTime change is announced.
                if (_startTime > _endTime)
                {
                    _endTime = _startTime;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyChangedExtensions.GetPropertyName(() => EndTime)));

                }
            }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set
            {
                _endTime = value;

                if (_endTime < _startTime)
                {
                    _startTime = _endTime;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(PropertyChangedExtensions.GetPropertyName(() => StartTime)));
                }
            }
        }

        public int Time
        {
            get { return _time; }
            set
            {
                _time = value;

                // Example: 0 becomes 1, 30 becomes 24, and 8 stays 8.
                if (_time < 1)
                {
                    _time = 1;
                }

                if (_time > 24)
                {
                    _time = 24;
                }
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This check requires the exact same runtime type, so a derived instance never equals
            // a base Period.
            if (obj.GetType() != GetType()) return false;
            return Equals((Period) obj);
        }
    }
}
