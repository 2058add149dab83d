/*
 * Rebuilds its content every time it opens. It adds one checkable item per column of the DataGrid
 * in DataContext, each switching that column between Visible and Collapsed, then an item that
 * closes the popup and runs ShowCustomFieldsDialog. The constructor flags decide which of these
 * groups appear.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.View
{
    /// <summary>
    /// Всплывающее меню заголовка колонки таблицы гантта: видимость колонок таблицы
    /// (DataContext — таблица) и вызов диалога настраиваемых полей.
    /// </summary>
    public class GanttHeaderContextMenuPopup : Popup
    {
        private readonly bool _showColumns;
        private readonly bool _showCustomFields;
        private readonly StackPanel _items = new StackPanel();

        public GanttHeaderContextMenuPopup(bool showColumns, bool showCustomFields)
        {
            _showColumns = showColumns;
            _showCustomFields = showCustomFields;
            Child = new Border
            {
                Background = Brushes.White,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Child = _items
            };
            Opened += OnOpened;
        }

        /// <summary>
        /// Открывает диалог настраиваемых полей.
        /// </summary>
        public Action ShowCustomFieldsDialog { get; set; }

        private void OnOpened(object sender, EventArgs e)
        {
            // Clearing first stops items from piling up across openings and lets the list follow
            // columns that changed since the last opening.
            _items.Children.Clear();
            // When DataContext is not a DataGrid, no column items are added even if columns are
            // enabled.
            if (_showColumns && DataContext is DataGrid table)
            {
                foreach (DataGridColumn column in table.Columns)
                {
                    DataGridColumn current = column;
                    // A Hidden column shows as unchecked; StaysOpenOnClick lets several columns be
                    // toggled in one opening.
                    var item = new MenuItem
                    {
                        Header = current.Header,
                        IsCheckable = true,
                        IsChecked = current.Visibility == Visibility.Visible,
                        StaysOpenOnClick = true
                    };
                    // Unchecking sets Collapsed, so the column gives up its space.
                    item.Click += (s, args) => current.Visibility = item.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                    _items.Children.Add(item);
                }
            }

            if (_showCustomFields)
            {
                var customFields = new MenuItem { Header = LocalizationResources.NewCustomizableField };
                customFields.Click += (s, args) =>
                {
                    // The popup closes before the dialog opens; with no callback set, the click
                    // only closes it.
                    IsOpen = false;
                    ShowCustomFieldsDialog?.Invoke();
                };
                _items.Children.Add(customFields);
            }
        }
    }
}
