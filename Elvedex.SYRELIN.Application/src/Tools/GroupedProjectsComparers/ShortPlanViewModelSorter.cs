/*
 * Compares two plans for one list column by handing off to a typed sorter chosen by the column's
 * kind, then breaks ties by plan name and base start time. A fresh typed sorter is built on every
 * call, carrying the direction flag and, for custom fields only, the guid. Column types not listed
 * in the switch leave the result at 0 and are ordered only by the tie-breaks.
 */
using System;
using System.Collections.Generic;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Controls.Models;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    class ShortPlanViewModelSorter : IComparer<ShortPlanViewModel>
    {

        private readonly bool _isAscending;
        private readonly PlanListColumnType _columnType;
        private readonly Guid _guid;

        public ShortPlanViewModelSorter(bool isAscending, PlanListColumnType columnType, Guid guid = new Guid())
        {
            _columnType = columnType;
            _isAscending = isAscending;
            _guid = guid;
        }

        public int Compare(ShortPlanViewModel firstPlan, ShortPlanViewModel secondPlan)
        {
            var res = 0;

            // The case groups route date, text, duration, numeric, priority and custom-field
            // columns to their own comparer, and each comparer receives the direction flag.
            switch (_columnType)
            {
                case PlanListColumnType.BaseStartTime:
                case PlanListColumnType.BaseEndTime:
                case PlanListColumnType.TasksStartTime:
                case PlanListColumnType.TasksEndTime:
                case PlanListColumnType.ProjectRealStartTime:
                case PlanListColumnType.ProjectRealEndTime:
                    var datetimeSorter = new ShortPlanViewModelDateTimeSorter(_isAscending, _columnType);
                    res = datetimeSorter.Compare(firstPlan, secondPlan);
                    break;

                case PlanListColumnType.PlanName:
                case PlanListColumnType.Project:
                case PlanListColumnType.Author:
                case PlanListColumnType.Responsible:
                    var stringSorter = new ShortPlanViewModelStringSorter(_isAscending, _columnType);
                    res = stringSorter.Compare(firstPlan, secondPlan);
                    break;

                case PlanListColumnType.DurationPlaned:
                case PlanListColumnType.TasksDuration:
                    var timespanSorter = new ShortPlanViewModelTimeSpanSorter(_isAscending, _columnType);
                    res = timespanSorter.Compare(firstPlan, secondPlan);
                    break;

                case PlanListColumnType.ComplitePercent:
                case PlanListColumnType.PlannedCost:
                case PlanListColumnType.PaidCost:
                case PlanListColumnType.BaseEffort:
                    var doubleSorter = new ShortPlanViewModelDoubleSorter(_isAscending, _columnType);
                    res = doubleSorter.Compare(firstPlan, secondPlan);
                    break;

                case PlanListColumnType.Priority:
                    var intSorter = new ShortPlanViewModelIntSorter(_isAscending, _columnType);
                    res = intSorter.Compare(firstPlan, secondPlan);
                    break;

                case PlanListColumnType.CustomFields:
                    var customColumnsorter = new ShortPlanViewModelCustomColumnSorter(_isAscending, _guid);
                    res = customColumnsorter.Compare(firstPlan, secondPlan);
                    break;
            }

            // The tie-breaks ignore _isAscending. The first is a case-insensitive plan-name
            // comparison, skipped when the column is already PlanName. The second compares base
            // start time with the flag fixed at true, skipped when that was the column. Example:
            // sorting Priority descending with two equal-priority plans named Beta and alpha puts
            // alpha first, and plans whose names are also equal fall through to the base start
            // time comparison.
            if (res == 0)
            {
                if (_columnType != PlanListColumnType.PlanName)
                    res = String.Compare(firstPlan.PlanName, secondPlan.PlanName, StringComparison.OrdinalIgnoreCase);

                if (res == 0 && _columnType != PlanListColumnType.BaseStartTime)
                    res = DateTimeComparer.CompareDateTime(firstPlan.BaseStartTime, secondPlan.BaseStartTime, true);
            }

            return res;
        }
    }
}
