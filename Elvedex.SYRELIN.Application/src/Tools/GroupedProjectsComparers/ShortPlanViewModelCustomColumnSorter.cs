/*
 * Orders plan view models by the value of one custom field, looked up in each plan's
 * CustomFieldsDictionary under the string form of the guid. The type of the first plan's field
 * picks the branch: strings compare ordinally and doubles numerically. A field that is not of the
 * expected view model type reads as an empty string or 0. If either plan lacks the field, the two
 * compare equal.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.Tools.GroupedProjectsComparers
{
    internal class ShortPlanViewModelCustomColumnSorter : IComparer<ShortPlanViewModel>
    {
        private readonly bool _isAscending;
        private readonly Guid _guid;

        public ShortPlanViewModelCustomColumnSorter(bool isAscending, Guid guid)
        {
            _isAscending = isAscending;
            _guid = guid;
        }

        public int Compare(ShortPlanViewModel firstPlan, ShortPlanViewModel secondPlan)
        {
            int result = 0;
            // If either plan has no entry under this key, the method returns 0 at the end, so that
            // pair compares equal.
            if (firstPlan.CustomFieldsDictionary.ContainsKey(_guid.ToString()) &&
                secondPlan.CustomFieldsDictionary.ContainsKey(_guid.ToString()))
            {
                CustomFieldViewModel firstField = firstPlan.CustomFieldsDictionary[_guid.ToString()];
                CustomFieldViewModel secondField = secondPlan.CustomFieldsDictionary[_guid.ToString()];
                // Only the first field's type picks the branch; the second field is cast with
                // "as", so a field of another type becomes null and reads as the default value.
                switch (firstField.FieldType)
                {
                    case CustomFieldType.String:
                        var firstStringField = firstField as StringCustomFieldViewModel;
                        var secondStringField = secondField as StringCustomFieldViewModel;
                        var firtString = firstStringField?.StringValue ?? string.Empty;
                        var secondString = secondStringField?.StringValue ?? string.Empty;
                        // Descending order swaps the arguments instead of negating the result.
                        return _isAscending
                            ? string.Compare(firtString, secondString, StringComparison.Ordinal)
                            : string.Compare(secondString, firtString, StringComparison.Ordinal);
                    case CustomFieldType.Double:
                        var firstDoubleField = firstField as DoubleCustomFieldViewModel;
                        var secondDoubleField = secondField as DoubleCustomFieldViewModel;
                        // Example: if the first field is not a DoubleCustomFieldViewModel, it
                        // reads as 0, so against 2.5 it sorts first when ascending.
                        var firtDouble = firstDoubleField?.DoubleValue ?? 0;
                        var secondDouble = secondDoubleField?.DoubleValue ?? 0;
                        return _isAscending ? firtDouble.CompareTo(secondDouble) : secondDouble.CompareTo(firtDouble);
                    default :
                        // Any field type other than String or Double throws, which stops the sort.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return _isAscending ? result : -result;
        }
    }
}
