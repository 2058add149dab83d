/*
 * Orders groups of plans for a grouped plan list and, along the way, sorts the plans inside each
 * group it compares by the chosen column. Time-interval group types defer to GroupTimesConverter.
 * Author and project groups sort by name and keep the not-defined group at the end when ascending.
 * Every other group type sorts by name case-insensitively, and descending order negates the
 * result.
 */
using System;
using System.Collections.Generic;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Converters;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Controls.Models;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    public class GroupedProjectsSorter : IComparer<ShortPlanViewModel>
    {
        public static readonly String ProjectNotDefined = Resources.WithoutProjectStructure;
        public static readonly String PersonNotDefined = Resources.NotDefined;

        private readonly PlanListGroupType _groupType;
        private readonly bool _groupIsAscending;
        private readonly bool _columnIsAscending;
        private readonly PlanListColumnType _columnType;
        private readonly Guid _guid;

        public GroupedProjectsSorter(bool groupIsAscending, PlanListGroupType groupType, bool columnIsAscending,
            PlanListColumnType columnType, Guid guid = new Guid())
        {
            _groupType = groupType;
            _groupIsAscending = groupIsAscending;
            _columnIsAscending = columnIsAscending;
            _columnType = columnType;
            _guid = guid;
        }

        public int Compare(ShortPlanViewModel firstGroup, ShortPlanViewModel secondGroup)
        {
            // Both groups' PlanList are sorted in place on every comparison, so after a full sort
            // of the groups each inner list is ordered by the column sorter; the guid is passed
            // through for custom-field columns.
            var sorter = new ShortPlanViewModelSorter(_columnIsAscending, _columnType, _guid);
            firstGroup.PlanList.Sort(sorter);
            secondGroup.PlanList.Sort(sorter);

            if (_groupType == PlanListGroupType.ActualStartDateTime ||
                _groupType == PlanListGroupType.ActualEndDateTime)
                return GroupTimesConverter.CompareTimeIntervals(firstGroup.Name, secondGroup.Name, _groupIsAscending);

            if (_groupType == PlanListGroupType.Author ||
                _groupType == PlanListGroupType.Project)
            {

                var res = String.Compare(firstGroup.Name, secondGroup.Name, StringComparison.OrdinalIgnoreCase);
                if (res != 0)
                {
                    // Example: comparing ProjectNotDefined with another name sets res to 1, so
                    // ascending order puts the placeholder last and descending order (-1) puts it
                    // first. Equal names keep res at 0 and skip these checks.
                    if (firstGroup.Name == PersonNotDefined || firstGroup.Name == ProjectNotDefined)
                    {
                        res = 1;
                    }
                    else if (secondGroup.Name == PersonNotDefined || secondGroup.Name == ProjectNotDefined)
                    {
                        res = -1;
                    }
                }
                return _groupIsAscending
                    ? res
                    : -res;
            }

            var result = String.Compare(firstGroup.Name, secondGroup.Name, StringComparison.OrdinalIgnoreCase);
            return _groupIsAscending
                ? result
                : -result;
        }

    }
}
