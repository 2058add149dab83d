/*
 * Finds the first temporary period in a sequence whose own IsDateBelongsToPeriod check accepts a
 * given date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Data.Extensions
{
    public static class TemporaryPeriodExtensions
    {
        public static TemporaryPeriod GetParentPeriod(this IEnumerable<TemporaryPeriod> periodsCollection, DateTime date)
        {
            // A null collection returns null instead of throwing, as do an empty collection and no
            // match; with overlapping periods, the earliest in enumeration order wins.
            if (periodsCollection == null)
            {
                return null;
            }
            return periodsCollection.FirstOrDefault((p) => p.IsDateBelongsToPeriod(date));
        }
    }
}
