/*
 * Checkbox popup for picking a subset of names, with an "All" box at index 0 followed by one box
 * per resource. A null divisionFilter means no restriction, so every box starts checked; otherwise
 * only listed names start checked. OK sets Filtered and builds FiltredList, which is null when All
 * is checked and otherwise holds the checked names; Cancel clears Filtered. The click handler
 * keeps the All box in step with the individual boxes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Controls.Controls
{
    public partial class PopupFilter
    {
        public PopupFilter(IEnumerable<string> resources, List<string> divisionFilter)
        {
            InitializeComponent();

            Func<string, CheckBox> createChecBox = (text) =>
            {
                var checkBox = new CheckBox { Content = text };
                // With no filter every box, All included, starts checked.
                checkBox.IsChecked = divisionFilter == null ||
                                       divisionFilter.Contains(text);
                checkBox.Click += FilterElementChecked;

                return checkBox;
            };

            var allChBox = createChecBox(Ru.SYRELIN.Localization.Properties.Resources.All);
            root.Items.Add(allChBox);
            foreach (var resource in resources)
            {
                root.Items.Add(createChecBox(resource));
            }
            // Set after the loop so All depends only on whether a filter was given, even if the
            // list happens to contain the All label.
            allChBox.IsChecked = divisionFilter == null;
        }

        public bool Filtered { get; private set; }

        public List<string> FiltredList { get; private set; }

        #region EventHandlers

        private void OkClick(object sender, RoutedEventArgs e)
        {
            Filtered = true;

            // A null FiltredList tells the owner not to filter at all.
            if (((CheckBox) root.Items[0]).IsChecked == true)
                FiltredList = null;
            else
            {
                FiltredList = new List<string>();
                // Starts at 1 to skip All; if nothing is checked the result is an empty list, not
                // null.
                for (int i = 1; i < root.Items.Count; i++)
                {
                    var item = (CheckBox) root.Items[i];
                    if (item.IsChecked == true)
                    {
                        FiltredList.Add(item.Content.ToString());
                    }
                }
            }

            IsOpen = false;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            // FiltredList keeps whatever value it had before.
            Filtered = false;
            IsOpen = false;
        }

        #endregion

        /// <summary>
        /// Отработка установки чекбокса
        /// </summary>
        private void FilterElementChecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            //Если отметили "Все" - всё отметить
            if (checkBox == root.Items[0])
            {
                foreach (CheckBox item in root.Items)
                {
                    item.IsChecked = checkBox.IsChecked;
                }
            }
            else
            {
                //как только отметили одну  - снимается ав ыбор со всех
                // если все отмечены к при выборе 1 - все отметить
                if (checkBox.IsChecked == true)
                {
                    // All becomes checked only when every name box is checked; for example, with
                    // three names, checking the last unchecked one also checks All.
                    bool allChecked = true;
                    for (int i = 1; i < root.Items.Count; i++)
                    {
                        if (((CheckBox)root.Items[i]).IsChecked == false)
                        {
                            allChecked = false;
                            break;
                        }
                    }
                    (root.Items[0] as CheckBox).IsChecked = allChecked;
                }
                else
                {
                    (root.Items[0] as CheckBox).IsChecked = false;
                }
            }
        }

        private void FilterElementUnchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            // Unchecking All clears every box; unchecking any other box clears only All.
            if (checkBox == root.Items[0])
            {
                foreach (CheckBox item in root.Items)
                {
                    item.IsChecked = false;
                }
            }
            else
            {
                (root.Items[0] as CheckBox).IsChecked = false;
            }
        }
    }
}
