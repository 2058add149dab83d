/*
 * Shows the days of the week as a check combo box and maps the checked items to a list of
 * DayOfWeekViewModel values. The items are built from the public static fields of
 * DayOfWeekViewModel. Each field is labelled with its Description attribute, or with its field
 * name when it has none. The base control keeps the selection as a comma-joined string of these
 * labels in SelectedValue. SelectedDays converts in both directions: a user toggle parses the
 * string into days, and a set or bound list is written back as the string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Primitives;

namespace Elvedex.SYRELIN.Application.Controls
{
    public class DaysCheckComboBox : CheckComboBox
    {
        public static readonly DependencyProperty SelectedDaysProperty = DependencyProperty.Register("SelectedDays", typeof(List<DayOfWeekViewModel>), typeof(DaysCheckComboBox)
            , new PropertyMetadata(null, OnDayOfWeeksChanged));

        /// <summary>
        /// Both maps are filled by Initialize. ToDictionary throws if two fields share a label or a
        /// value.
        /// </summary>
        private IDictionary<object, object> _valueToNameMap;
        private IDictionary<object, object> _nameToValueMap;

        public DaysCheckComboBox()
        {
            Initialize();

            ItemSelectionChanged += DaysCheckComboBoxItemSelectionChanged;
            // Initialize must run before this line, because the items are the label keys of
            // _nameToValueMap.
            ItemsSource = _nameToValueMap.Keys.Cast<string>().ToList();
        }

        public List<DayOfWeekViewModel> SelectedDays
        {
            // The getter parses the current selection string instead of reading the stored list.
            get { return GetDays((string)GetValue(Selector.SelectedValueProperty)); }
            set
            {
                SetValue(Selector.SelectedValueProperty, GetDayOfWeekViewModelString(value));
                SetValue(SelectedDaysProperty, value);
            }
        }

        private static void OnDayOfWeeksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DaysCheckComboBox)d;
            // A null list becomes an empty list, which is written as an empty string and clears
            // every check.
            control.SetDayOfWeeks((List<DayOfWeekViewModel>)e.NewValue ?? new List<DayOfWeekViewModel>());
        }

        private void Initialize()
        {
            _valueToNameMap = typeof(DayOfWeekViewModel).GetFields(BindingFlags.Public | BindingFlags.Static)
                .ToDictionary(fi => fi.GetValue(null), GetDescription);
            _nameToValueMap = _valueToNameMap.ToDictionary(kvp => kvp.Value, kvp => kvp.Key);
        }

        private void DaysCheckComboBoxItemSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // After a toggle, the updated string is parsed back into days and stored in
            // SelectedDays, where bindings see it.
            SetValue(SelectedDaysProperty, GetDays(SelectedValue));
        }

        private object GetDescription(FieldInfo fieldInfo)
        {
            var descriptionAttribute = (DescriptionAttribute)Attribute.GetCustomAttribute(fieldInfo, typeof(DescriptionAttribute));
            return descriptionAttribute == null ? fieldInfo.Name : descriptionAttribute.Description;
        }

        private void SetDayOfWeeks(List<DayOfWeekViewModel> days)
        {
            SetValue(Selector.SelectedValueProperty, GetDayOfWeekViewModelString(days));
        }

        private List<DayOfWeekViewModel> GetDays(string selectedValues)
        {
            // Empty pieces are dropped, so "" gives an empty list. For labels A and B, "A,B" gives
            // their two values in that order.
            return selectedValues.Split(',')
                .Where(value => !string.IsNullOrEmpty(value))
                .Select(value => GetDayOfWeekViewModel(value)).ToList();
        }

        private DayOfWeekViewModel GetDayOfWeekViewModel(string value)
        {
            // A label missing from the map throws KeyNotFoundException.
            return (DayOfWeekViewModel)_nameToValueMap[value];
        }

        private string GetDayOfWeekViewModelString(List<DayOfWeekViewModel> dayOfWeekViewModels)
        {
            var result = string.Empty;
            // The loop puts a comma before every item but the first. For example, two days
            // labelled A and B give "A,B", and an empty list gives "".
            for (var i = 0; i < dayOfWeekViewModels.Count; i++)
            {
                if (i != 0)
                {
                    result += ",";
                }
                result += _valueToNameMap[dayOfWeekViewModels[i]]?.ToString();
            }
            return result;
        }
    }
}
