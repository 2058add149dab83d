/*
 * Checks IntervalCalculator's overlap tests against March 2024. One Item implements both holder
 * interfaces, so the same dates feed the work check (StartTime/EndTime) and the plan check
 * (BaseStartTime/BaseEndTime). The theory expects both checks to give the same answer. A separate
 * fact probes the unbounded check at the period's first instant.
 */
using System;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Tools.StateCalculators;
using Elvedex.SYRELIN.Data.Models;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    public class IntervalCalculatorTests
    {
        /// <summary>
        /// Implementing both interfaces lets one object stand for a work and a plan, so a date pair
        /// is checked both ways.
        /// </summary>
        private sealed class Item : IDataHolder, IBaseDataHolder
        {
            public DateTime StartTime { get; set; }
            public DateTime EndTime { get; set; }
            public DateTime? BaseStartTime { get; set; }
            public DateTime? BaseEndTime { get; set; }
        }

        /// <summary>
        /// The end is midnight of 31 March, so the row starting 31 March counts as inside only
        /// because the bound counts.
        /// </summary>
        private static readonly SyrelinTimePeriod March = new SyrelinTimePeriod(new DateTime(2024, 3, 1), new DateTime(2024, 3, 31), TimePeriodType.Month);

        /// <summary>
        /// A work or plan is in the dashboard's period when its dates overlap it, both
        /// bounds counting; a plan without base dates is in none.
        /// </summary>
        [Theory]
        [InlineData(2, 10, 3, 5, true)]
        [InlineData(2, 20, 3, 31, true)]
        [InlineData(3, 31, 4, 5, true)]
        [InlineData(2, 1, 2, 29, false)]
        [InlineData(4, 1, 4, 2, false)]
        public void ObjectsOverlappingThePeriodAreInIt(int startMonth, int startDay, int endMonth, int endDay, bool inside)
        {
            var start = new DateTime(2024, startMonth, startDay);
            var end = new DateTime(2024, endMonth, endDay);
            // Both date pairs carry the same values, which is why one expected result serves both
            // assertions.
            var item = new Item { StartTime = start, EndTime = end, BaseStartTime = start, BaseEndTime = end };

            Assert.Equal(inside, IntervalCalculator.Instanse.IsInTimeInterval((IDataHolder)item, March));
            Assert.Equal(inside, IntervalCalculator.Instanse.IsInTimeInterval((IBaseDataHolder)item, March));
            // Only BaseStartTime is set and BaseEndTime stays null, so this plan must fall in no
            // period whatever its start.
            Assert.False(IntervalCalculator.Instanse.IsInTimeInterval((IBaseDataHolder)new Item { BaseStartTime = start }, March));
        }

        /// <summary>
        /// Without bounds, a work that ends exactly when the period starts is outside it.
        /// </summary>
        [Fact]
        public void WorkEndingAtThePeriodStartIsOutsideWithoutBounds()
        {
            // This work ends at midnight 1 March, exactly the period start, and must be outside;
            // the next one ends twelve hours later and must be inside.
            var endsAtStart = new Item { StartTime = new DateTime(2024, 2, 28), EndTime = new DateTime(2024, 3, 1) };
            var endsInside = new Item { StartTime = new DateTime(2024, 2, 28), EndTime = new DateTime(2024, 3, 1, 12, 0, 0) };

            Assert.False(IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(endsAtStart, March));
            Assert.True(IntervalCalculator.Instanse.IsInTimeIntervalWithoutBounds(endsInside, March));
        }
    }
}
