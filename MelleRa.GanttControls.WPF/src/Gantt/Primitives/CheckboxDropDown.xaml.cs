using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.Primitives
{
    /// <summary>
    /// Interaction logic for CheckboxDropDown.xaml
    /// </summary>
    public partial class CheckboxDropDown
    {
        bool _loading;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CheckboxDropDown()
        {
            InitializeComponent();
            // The DataContext is set on the inner root rather than the control. The SelectionText
            // binding then finds this control, while the control itself keeps the DataContext
            // inherited from its parent.
            root.DataContext = this;
        }

        static void OnItemsSourceChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CheckboxDropDown v = o as CheckboxDropDown;
            if (v != null)
            {
                v.OnItemsSourceChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
                // Clearing ItemsSource also clears the selection. The rebuild above still ran with
                // the old SelectedItems.
                if (e.NewValue == null)
                {
                    v.SelectedItems = null;
                }
            }

        }

        /// <summary>
        /// Returns/Sets ItemsSource.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Selection changed event.
        /// </summary>
        public event SelectionchangedHandler SelectionChanged;

        /// <summary>
        /// Selection changed handler.
        /// </summary>
        public delegate void SelectionchangedHandler(object sender, EventArgs e);

        static void OnSelectedItemsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            CheckboxDropDown c = o as CheckboxDropDown;
            if (c != null)
            {
                c.OnSelectedItemsChanged(e.OldValue as IEnumerable, e.NewValue as IEnumerable);
                // Raised on every SelectedItems change, including checkbox clicks and the clear
                // caused by a null ItemsSource.
                c.OnSelectionChanged();
            }
        }

        void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns/Sets Selected items.
        /// </summary>
        public IEnumerable SelectedItems
        {
            get
            {
                return (IEnumerable)GetValue(SelectedItemsProperty);
            }
            set
            {
                SetValue(SelectedItemsProperty, value);
            }
        }

        /// <summary>
        /// Returns/Sets display text for control.
        /// </summary>
        public string SelectionText
        {
            get
            {
                return (string)GetValue(SelectionTextProperty);
            }
            set
            {
                SetValue(SelectionTextProperty, value);
            }
        }

        /// <summary>
        /// Returns/Sets member name to be displayed from each item given the item collection.
        /// </summary>
        public string DisplayMember
        {
            // This is a plain property, so changing it does not rebuild the list. Set it before
            // ItemsSource.
            get;
            set;
        }

        /// <summary>
        /// Override this method to, catch item sources changes in case you are creating a
        /// derived dropdown control.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // The list is materialized so the SelectionModel objects the checkboxes toggle are the
            // same ones CheckBox_Click reads back. The lazy sequence would create new models on
            // each enumeration.
            dropdown.ItemsSource = SelectionModel.BuildSelectionModel(newValue, SelectedItems, DisplayMember).ToList();
            UpdateSelectionText();
        }

        /// <summary>
        /// Override this method to, catch selected items source changes in case you are creating a
        /// derived dropdown control.
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        protected virtual void OnSelectedItemsChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // A selection that comes from a click keeps the existing models, which already hold
            // the checkbox state. Only a change from outside rebuilds them.
            if (!_loading)
            {
                dropdown.ItemsSource = SelectionModel.BuildSelectionModel(this.ItemsSource, SelectedItems, DisplayMember).ToList();
            }
            UpdateSelectionText();
        }

        void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _loading = true;
            // GetSelectedItems returns a new list every time, so the property always changes and
            // OnSelectedItemsChanged runs while _loading is still true.
            SelectedItems = SelectionModel.GetSelectedItems(dropdown.ItemsSource as IEnumerable<SelectionModel>);
            _loading = false;
        }

        void UpdateSelectionText()
        {
            SelectionText = SelectionModel.GetSelectionText(dropdown.ItemsSource as IEnumerable<SelectionModel>);
        }

        void dropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the combo's own selection keeps it from showing a single item, leaving the
            // TextBlock overlay to show SelectionText.
            dropdown.SelectedItem = null;
        }


        /// <summary>
        /// Helper class that helps to modelling in memory items LightWeightSelectors
        /// Contains - selected states, display text and underlying LightWeightSelector real object.
        /// </summary>
        public class SelectionModel
        {
            object Item
            {
                get;
                set;
            }

            private ValueBinder<string> _dispTextBinder;

            /// <summary>
            /// Returns display text.
            /// </summary>
            public string DisplayText
            {
                get
                {
                    if (_dispTextBinder != null)
                    {
                        return _dispTextBinder.Value;
                    }
                    return Item.ToString();
                }
            }


            /// <summary>
            /// Returns/Sets selection status.
            /// </summary>
            public bool IsSelected
            {
                get;
                set;
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="item"></param>
            /// <param name="displayMember"></param>
            /// <param name="isSelected"></param>
            public SelectionModel(object item, string displayMember, bool isSelected)
            {
                Item = item;

                if (!string.IsNullOrEmpty(displayMember))
                {
                    // DisplayMember is used as a binding path on the item.
                    _dispTextBinder = new ValueBinder<string>(Item, new Binding(displayMember));
                }
                IsSelected = isSelected;
            }

            /// <summary>
            /// Builds in-memory list of selection model.
            /// </summary>
            /// <param name="values"></param>
            /// <param name="selectedItems"></param>
            /// <param name="displayMember"></param>
            /// <returns></returns>
            public static IEnumerable<SelectionModel> BuildSelectionModel(IEnumerable values, IEnumerable selectedItems, string displayMember)
            {
                // This is an iterator. It runs only when enumerated and builds new models each
                // time. A null values sequence yields nothing, and a null selectedItems leaves
                // every item unchecked.
                if (values != null)
                {
                    if (selectedItems != null)
                    {
                        foreach (var v in values)
                        {
                            yield return new SelectionModel(v, displayMember, IsIn(selectedItems, v));
                        }
                    }
                    else
                    {
                        foreach (var v in values)
                        {
                            yield return new SelectionModel(v, displayMember, false);
                        }
                    }
                }
            }


            static bool IsIn(IEnumerable list, object value)
            {
                foreach (var item in list)
                {
                    // Objects match by reference only. String entries in the selected list also
                    // match by text, so equal but distinct non-string objects count as unselected.
                    if (item == value)
                    {
                        return true;
                    }
                    else if (item.GetType() == typeof(string) && item.ToString() == value.ToString())
                    {
                        return true;
                    }
                }
                return false;
            }


            /// <summary>
            /// Gets display text given the selection model collection.
            /// </summary>
            /// <param name="selection"></param>
            /// <returns></returns>
            public static string GetSelectionText(IEnumerable<SelectionModel> selection)
            {
                // The selected items' texts are joined with ", ". With nothing selected, the
                // result is empty.
                return string.Join(", ", from x in selection where x.IsSelected select x.DisplayText);
            }

            /// <summary>
            /// Gets selected items given the selection model collection.
            /// </summary>
            /// <param name="items"></param>
            /// <returns></returns>
            public static IEnumerable GetSelectedItems(IEnumerable<SelectionModel> items)
            {
                // A new list is returned on every call, in item order rather than click order.
                IList<object> l = new List<object>();
                foreach (var item in items)
                {
                    if (item.IsSelected)
                    {
                        l.Add(item.Item);
                    }

                }
                return l;
            }

        }

        /// <summary>
        /// A dependency property that holds items to be displayed in the check boxes.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(
            "ItemsSource",
            typeof(IEnumerable),
            typeof(CheckboxDropDown),
            new PropertyMetadata(null, OnItemsSourceChanged));

        /// <summary>
        /// A dependency property that represent seleted items.
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register(
            "SelectedItems",
            typeof(IEnumerable),
            typeof(CheckboxDropDown),
            new PropertyMetadata(null, OnSelectedItemsChanged));

        /// <summary>
        /// A dependency property that represent display text. 
        /// </summary>
        public static readonly DependencyProperty SelectionTextProperty =
            DependencyProperty.Register(
            "SelectionText",
            typeof(string),
            typeof(CheckboxDropDown),
            new PropertyMetadata(""));

    }
}
