/*
 * Provides comparers for TaskInfo items that are shown in groups. TaskInfoGroupSorter orders items
 * only by the group name that a PropertyGroupDescription produces. TaskInfoSorter applies the same
 * group comparison first and, within a group, compares one chosen column. Both also implement the
 * non-generic IComparer, which accepts only TaskInfo arguments and throws ArgumentException for
 * anything else, including null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.Converters;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using TaskInfoEnums = Elvedex.SYRELIN.Application.ViewModel.TaskInfoEnums;

namespace Elvedex.SYRELIN.Application.Tools
{
    class TaskInfoGroupSorter : IComparer<TaskInfo>, IComparer
    {
        private readonly ListSortDirection _sortDirection;
        private readonly PropertyGroupDescription _groupDescription;

        /// <summary>
        /// Multiplying by 1 or -1 keeps or reverses the order.
        /// </summary>
        private int AscCoeff => _sortDirection == ListSortDirection.Ascending ? 1 : -1;

        public TaskInfoGroupSorter(PropertyGroupDescription groupDescription, ListSortDirection sortDirection = ListSortDirection.Ascending)
        {
            _sortDirection = sortDirection;
            _groupDescription = groupDescription;
        }

        public int Compare(object x, object y)
        {
            var task1 = x as TaskInfo;
            var task2 = y as TaskInfo;
            if (task1 == null || task2 == null) throw new ArgumentException();
            return Compare(task1, task2);
        }

        public int Compare(TaskInfo task1, TaskInfo task2)
        {
            // Without a group description, every pair compares as equal.
            return (_groupDescription != null ? CompareGroups(task1, task2, _groupDescription) : 0) * AscCoeff;
        }

        public static int CompareGroups(TaskInfo task1, TaskInfo task2, PropertyGroupDescription groupDescription)
        {
            // Group names are first compared case-insensitively by ordinal value, and identical
            // names end the comparison with 0.
            string groupName1 = groupDescription.GroupNameFromItem(task1, 0, System.Globalization.CultureInfo.CurrentCulture).ToString();
            string groupName2 = groupDescription.GroupNameFromItem(task2, 0, System.Globalization.CultureInfo.CurrentCulture).ToString();
            int result = String.Compare(groupName1, groupName2, StringComparison.OrdinalIgnoreCase);
            if (result == 0) return 0;
            // For groups made by GroupTimesConverter, the name order is replaced by
            // CompareTimeIntervals, and a 0 from it still yields 0. Any other converter uses the
            // plain name order.
            if (groupDescription.Converter is GroupTimesConverter)
            {
                result = GroupTimesConverter.CompareTimeIntervals(groupName1, groupName2, true);
                if (result != 0) return result;
            }
            else return result;
            return 0;
        }
    }

    class TaskInfoSorter : IComparer<TaskInfo>, IComparer
    {
        private readonly TaskInfoEnums.TaskColumnType _columnType;
        private readonly ListSortDirection _sortDirection;
        private readonly PropertyGroupDescription _groupDescription;

        private int AscCoeff => _sortDirection == ListSortDirection.Ascending ? 1 : -1;

        public TaskInfoSorter(TaskInfoEnums.TaskColumnType columnType, ListSortDirection sortDirection, PropertyGroupDescription groupDescription)
        {
            _columnType = columnType;
            _sortDirection = sortDirection;
            _groupDescription = groupDescription;
        }

        public int Compare(object x, object y)
        {
            var task1 = x as TaskInfo;
            var task2 = y as TaskInfo;
            if(task1 == null || task2 == null) throw new ArgumentException();
            return Compare(task1, task2);
        }

        public int Compare(TaskInfo task1, TaskInfo task2)
        {
            int result = 0;

            //группировка
            if (_groupDescription != null)
            {
                // The group result is returned without AscCoeff, so groups stay in ascending order
                // even when the column is sorted in descending order.
                result = TaskInfoGroupSorter.CompareGroups(task1, task2, _groupDescription);
                if (result != 0) return result;
            }

            switch (_columnType)
            {
                case TaskInfoEnums.TaskColumnType.Subject :
                    result = String.Compare(task1.Subject, task2.Subject, StringComparison.OrdinalIgnoreCase);
                    break;
                case TaskInfoEnums.TaskColumnType.Iniciator:
                    // A missing initiator counts as an empty name, so it comes before any named
                    // one in ascending order.
                    var initiatorName1 = task1.Iniciator != null ? task1.Iniciator.Name : String.Empty;
                    var initiatorName2 = task2.Iniciator != null ? task2.Iniciator.Name : String.Empty;
                    result = String.Compare(initiatorName1, initiatorName2, StringComparison.OrdinalIgnoreCase);
                    break;
                case TaskInfoEnums.TaskColumnType.Resource:
                    var resourceName1 = task1.Resource != null ? task1.Resource.Name : String.Empty;
                    var resourceName2 = task2.Resource != null ? task2.Resource.Name : String.Empty;
                    result = String.Compare(resourceName1, resourceName2, StringComparison.OrdinalIgnoreCase);
                    break;
                case TaskInfoEnums.TaskColumnType.SendDate:
                    // Dates are compared in ascending order here, with a missing date after every
                    // real one; the sort direction is applied once at the end.
                    result = DateTimeComparer.CompareDateTime(task1.SendTime, task2.SendTime);
                    break;
                case TaskInfoEnums.TaskColumnType.CriticalTime:
                    result = DateTimeComparer.CompareDateTime(task1.CriticalTime, task2.CriticalTime);
                    break;
                case TaskInfoEnums.TaskColumnType.EndDate:
                    result = DateTimeComparer.CompareDateTime(task1.EndTime, task2.EndTime);
                    break;
                default:
                    // Any column type other than the six listed throws.
                    throw new ArgumentOutOfRangeException();
            }

            // The sort direction affects only the column comparison, not the group order.
            return result*AscCoeff;
        }
    }
}
