/*
 * Keeps integer counts per date, sorted by date. AddValue adds to a date, FillToPeriod pads
 * missing days with zeros, and MonthTaskDistribution groups the counts by month.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    class TaskDistribution : IEnumerable<KeyValuePair<DateTime, int>>
    {
        private readonly SortedDictionary<DateTime, int> _collection = new SortedDictionary<DateTime, int>();

        public IEnumerator<KeyValuePair<DateTime, int>> GetEnumerator() =>
            _collection.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public int this[DateTime date]
        {
            get
            {
                // An absent date throws KeyNotFoundException rather than returning zero.
                return _collection[date];
            }
        }
        public int Count => _collection.Count;

        public void AddValue(DateTime date, int value)
        {
            // Adds to an existing count: AddValue(d, 2) followed by AddValue(d, 3) leaves 5 at d.
            _collection[date] = _collection.ContainsKey(date) ? _collection[date] + value : value;
        }

        public int TotalTaskCount()
        {
            return _collection.Values.Sum();
        }

        public int MaxValue()
        {
            // Max and Min throw InvalidOperationException on an empty collection; FillToPeriod
            // adds at least one entry unless EndDate is before BeginDate.
            return _collection.Values.Max();
        }

        public int MinValue()
        {
            return _collection.Values.Min(); 
        }

        public void FillToPeriod(SyrelinTimePeriod period)
        {
            DateTime startDate = period.BeginDate;
            DateTime endDate = period.EndDate;

            // Both ends are included and only the date parts are compared: the 1st to the 3rd
            // gives i from 0 to 2, three midnight keys. An existing key that carries a time of day
            // does not match, so a zero entry is added beside it.
            for (int i = 0; i <= (endDate.Date - startDate.Date).Days; ++i)
            {
                var value = startDate.Date.AddDays(i);
                if (!_collection.ContainsKey(value))
                {
                    _collection[value] = 0;
                }
            }
        }

        public TaskDistribution MonthTaskDistribution()
        {
            TaskDistribution distribution = new TaskDistribution();
            foreach(var pair in _collection)
            {
                // Counts are summed into the first day of their month; for example, 4 on Jan 5 and
                // 1 on Jan 20 become 5 on Jan 1.
                var monthStart = new DateTime(pair.Key.Year, pair.Key.Month, 1);
                distribution.AddValue(monthStart, pair.Value);
            }

            return distribution;
        }
    }

}
