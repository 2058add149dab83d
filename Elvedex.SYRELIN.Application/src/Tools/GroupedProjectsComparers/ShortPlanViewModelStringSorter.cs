/*
 * Compares two plans by a text column: plan name, author name, responsible name or project display
 * name, with a missing plan name, author, responsible person or project name treated as an empty
 * string. Descending order swaps the operands rather than negating the result. string.CompareTo
 * uses the current culture's rules, not the ordinal case-insensitive comparison the tie-breaks
 * use. An unlisted column type compares two empty strings and returns 0.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Controls.Models;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    public class ShortPlanViewModelStringSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAsc;
        private readonly PlanListColumnType _sorterType;

        public ShortPlanViewModelStringSorter(bool isAsc, PlanListColumnType sorterType)
        {
            _isAsc = isAsc;
            _sorterType = sorterType;
        }

        public int Compare(ShortPlanViewModel x, ShortPlanViewModel y)
        {
            var value1 = string.Empty;
            var value2 = string.Empty;

            switch (_sorterType)
            {
                case PlanListColumnType.PlanName:
                    value1 = x.PlanName ?? string.Empty;
                    value2 = y.PlanName ?? string.Empty;
                    break;
                case PlanListColumnType.Author:
                    value1 = x.Autor?.Name ?? string.Empty;
                    value2 = y.Autor?.Name ?? string.Empty;
                    break;
                case PlanListColumnType.Responsible:
                    value1 = x.Responsible != null ? x.Responsible.Name : string.Empty;
                    value2 = y.Responsible != null ? y.Responsible.Name : string.Empty;
                    break;
                case PlanListColumnType.Project:
                    value1 = x.ProjectShowabeName ?? string.Empty;
                    value2 = y.ProjectShowabeName ?? string.Empty;
                    break;
            }
            // Example: with values Beta and Alpha in descending order, the code computes
            // Alpha.CompareTo(Beta), a negative result, so Beta sorts first.
            if (!_isAsc)
                return value2.CompareTo(value1);

            return value1.CompareTo(value2);
        }
    }
}
