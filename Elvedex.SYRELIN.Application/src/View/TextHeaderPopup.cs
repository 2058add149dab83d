/*
 * A popup holding two sort menu items and a search box. Choosing a sort item records the
 * direction, sets IsClick and closes the popup. The owner can then read IsAscending and IsClick
 * after it closes to tell a chosen sort from a plain dismissal. Each edit of the search box is
 * passed straight to FilterTextChanged, if a handler is set.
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
    /// Меню заголовка текстовой колонки списка планов: сортировка А-Я / Я-А и строка поиска, текст
    /// которой сразу уходит в FilterTextChanged.
    /// </summary>
    public class TextHeaderPopup : Popup
    {
        private readonly TextBox _searchBox = new TextBox { MinWidth = 150, Margin = new Thickness(2) };

        public TextHeaderPopup()
            : this(string.Empty)
        {
        }

        public TextHeaderPopup(string filterText)
        {
            IsAscending = true;
            // Nothing in this class sets IsClick back to false after a sort, so it keeps reporting
            // the last choice.
            IsClick = false;

            var sortAz = new MenuItem { Header = LocalizationResources.NumSortAZ };
            sortAz.Click += (sender, args) => Sort(true);
            var sortZa = new MenuItem { Header = LocalizationResources.NumSortZA };
            sortZa.Click += (sender, args) => Sort(false);

            _searchBox.Text = filterText ?? string.Empty;
            // The current text is read on every change; with no handler assigned, the edit goes
            // nowhere.
            _searchBox.TextChanged += (sender, args) => FilterTextChanged?.Invoke(_searchBox.Text);

            var items = new StackPanel();
            items.Children.Add(sortAz);
            items.Children.Add(sortZa);
            items.Children.Add(_searchBox);
            Child = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = items };
        }

        public bool IsAscending { get; private set; }

        /// <summary>
        /// Выбрана сортировка (а не просто закрыто меню).
        /// </summary>
        public bool IsClick { get; private set; }

        /// <summary>
        /// Вызывается при каждом изменении текста поиска.
        /// </summary>
        public Action<string> FilterTextChanged { get; set; }

        /// <summary>
        /// Hiding the search box leaves only the two sort items in the popup.
        /// </summary>
        public Visibility SearchVisibility
        {
            get { return _searchBox.Visibility; }
            set { _searchBox.Visibility = value; }
        }

        private void Sort(bool isAscending)
        {
            IsAscending = isAscending;
            IsClick = true;
            IsOpen = false;
        }
    }
}
