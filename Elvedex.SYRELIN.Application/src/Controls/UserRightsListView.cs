/*
 * A ListBox whose template hosts a Telerik tree list that shows a hierarchy of
 * HierarchicalUserRight items and reports the chosen right as the ListBox selection. Setting
 * TreeItemsSource flattens the tree into ItemsSource. Applying the template copies the Columns
 * collection into the grid and nests children through the Childs property. It also hooks
 * double-click selection and the filter's distinct-value lists, which are mostly built from the
 * flattened rights.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;
using Telerik.Windows.Controls;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;
using Telerik.Windows.Controls.GridView;

namespace Elvedex.SYRELIN.Application.Controls
{
    public class UserRightsListView : ListBox
    {
        private const string ElementDataGrid = "Part_DataGrid";

        private RadTreeListView _dataGrid;

        private readonly ObservableCollection<GridViewColumn> _columns = new ObservableCollection<GridViewColumn>();

        public static readonly DependencyProperty TreeItemsSourceProperty =
            DependencyProperty.Register("TreeItemsSource", typeof(IList<HierarchicalUserRight>), typeof(UserRightsListView),
                new PropertyMetadata(null, OnItemsSourceChange));

        static UserRightsListView()
        {
            var type = typeof(UserRightsListView);
            // Makes the control use the style keyed by its own type. That template has to supply
            // the Part_DataGrid element, or none of the grid wiring in OnApplyTemplate happens.
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
        }

        /// <summary>
        /// Columns are copied into the grid only in OnApplyTemplate, so they need to be filled
        /// before the template is applied.
        /// </summary>
        public ObservableCollection<GridViewColumn> Columns
        {
            get { return _columns; }
        }


        public IList<HierarchicalUserRight> TreeItemsSource
        {
            get
            {
                return (IList<HierarchicalUserRight>) GetValue(TreeItemsSourceProperty);
            }
            set
            {
                SetValue(TreeItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Rebuilt on every read by walking the whole tree; nothing is cached.
        /// </summary>
        private IList<HierarchicalUserRight> Rights
        {
            get
            {
                var results = new List<HierarchicalUserRight>();
                GetUserRightsList(TreeItemsSource, results);
                return results;
            }
        }

        private static void OnItemsSourceChange(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var list = (UserRightsListView)d;
            // A null source is ignored, so the old ItemsSource stays in place. The items are the
            // flattened tree, so a nested right picked in the grid can become SelectedItem.
            if (list.TreeItemsSource == null) return;
            list.ItemsSource = list.Rights;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _dataGrid = GetTemplateChild(ElementDataGrid) as RadTreeListView;

            if (_dataGrid != null)
            {
                _dataGrid.PreviewMouseDoubleClick += DataGridMouseDoubleClick;
                _dataGrid.DistinctValuesLoading += DataGridDistinctValueLoad;
                // Columns defined in the template are replaced by the ones from Columns.
                _dataGrid.Columns.Clear();
                foreach (var column in Columns)
                {
                    _dataGrid.Columns.Add(column);
                }

                // Field filters are hidden on the first four columns, so Columns needs at least
                // four entries at this point; the distinct-value lists still appear in those
                // filters.
                _dataGrid.Columns[0].ShowFieldFilters = false;
                _dataGrid.Columns[1].ShowFieldFilters = false;
                _dataGrid.Columns[2].ShowFieldFilters = false;
                _dataGrid.Columns[3].ShowFieldFilters = false;
                // Each row's children come from its Childs property, which is what makes the grid
                // show a tree.
                _dataGrid.ChildTableDefinitions.Add(new TreeListViewTableDefinition
                {
                    ItemsSource = new Binding("Childs")
                });
            }
        }

        private void DataGridMouseDoubleClick(object sender, RoutedEventArgs e)
        {
            // Only a double-click commits the grid selection to the ListBox, and marking the event
            // handled stops it from going further.
            SelectedItem = _dataGrid.SelectedItem;
            e.Handled = true;
        }

        private void DataGridDistinctValueLoad(object sender, GridViewDistinctValuesLoadingEventArgs e)
        {
            // Columns are told apart by comparing their header text with localized strings, so a
            // header that is not a string matches none of the cases.
            var columnName = e.Column.Header as string;
            if (columnName == Ru.SYRELIN.Localization.Properties.Resources.NameHeader)
            {
                var names = Rights.Select(res => res.Name).Distinct().ToList();
                e.ItemsSource = names;
            }
            if (columnName == Ru.SYRELIN.Localization.Properties.Resources.GroupHeader)
            {
                // For the group column, the grid's distinct group values are mapped to the names
                // of the items whose Group is one of them. Only the top level of TreeItemsSource
                // is searched, not nested rights.
                var groupnNames = ((RadTreeListView)sender).GetDistinctValues(e.Column, false).Cast<string>().ToList();
                var groupCaptions = TreeItemsSource.Where(res => groupnNames.Contains(res.Group)).Select(res=>res.Name).Distinct();
                e.ItemsSource = groupCaptions;
            }
            if (columnName == Ru.SYRELIN.Localization.Properties.Resources.DescriptionHeader)
            {
                // Rights with a null Position are left out of the list.
                e.ItemsSource = Rights.Where(res => res.Position != null).Select(res => res.Position).Distinct();
            }
            if (columnName == Ru.SYRELIN.Localization.Properties.Resources.AccessHeader)
            {
                e.ItemsSource = Rights.Select(res => res.AccessLevel).Distinct();
            }
        }

        public IList<string> AccessStrings
        {
            get
            {
                // The not-assigned caption comes first, followed by one description per
                // AccessLevel value in declaration order. So index i+1 holds the i-th enum value,
                // and index 0 matches no enum value.
                var results = new List<string> { Ru.SYRELIN.Localization.Properties.Resources.AccessRightsNotAssigned };
                results.AddRange(((AccessLevel[])typeof(AccessLevel).GetEnumValues()).Select(access => UserRightViewModel.GetEnumDescription(access)));
                return results;
            }
        }

        /// <summary>
        /// Depth-first, with each parent before its children: A with children B (which has child D)
        /// and C gives A, B, D, C. A Childs that is already an IList is walked as it is; otherwise
        /// it is copied to a list first.
        /// </summary>
        private void GetUserRightsList(IList<HierarchicalUserRight> source, IList<HierarchicalUserRight> dest)
        {
            foreach (var right in source)
            {
                dest.Add(right);
                if (right.Childs.Any())
                {
                    GetUserRightsList(right.Childs as IList<HierarchicalUserRight> ?? right.Childs.ToList(), dest);
                }
            }
        }
    }
}
