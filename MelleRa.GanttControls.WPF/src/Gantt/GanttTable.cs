/*
 * A DataGrid-based table that finds its nearest GanttControl ancestor and routes its edits,
 * expand/collapse clicks and row moves through that control's model and ActionManager.
 * OnApplyTemplate captures the eight columns by position and sets their headers, and
 * OnCellEditEnding recognises the time columns by that header text. Committed edits become
 * undoable actions through CreateAction and AddActionToManager; a start-time commit also writes
 * PreferredStartTime straight onto the activity. Each loaded row subscribes to its activity's
 * LatestPropertyChanges list and highlights the cells of the listed properties, and OnUnloadingRow
 * removes the subscription and the highlights. Drag-and-drop moves run GanttControl.MoveRows
 * first, then PostMove makes the same move in the flat ItemsSource list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Undo;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.Windows.Controls.Gantt.Primitives;
using MelleRa.Windows.Controls.Gantt.Resources;
using System.Windows.Data;
using MelleRa.Windows.Controls.Gantt.ValueConverters;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// TreeGrid/spreadsheet type UI corresponding to a GanttControl, for structured display of
    /// the data (activities) in a GanttControl. 
    /// </summary>
    /// <remarks>
    /// <para>A GanttControl is designed for use with a GanttTable (they both have the Model property and
    /// their data is kept synchronised automatically in most cases). A GanttTable can only be used with
    /// a single GanttControl ; however, a GanttControl can have multiple GanttTables associated with it,
    /// in cases where you want to present the data is different ways e.g. one table might show the data
    /// in flat, tabular style and another, nested and hierarchical. Even in this scenario, the data within
    /// is synchronised.</para>
    /// </remarks>
    public class GanttTable : GanttTableBase, IGanttTable
    {
        /// <summary>
        /// Each of the four read-only flags registered here defaults to false, so a new table
        /// starts with those values editable.
        /// </summary>
        public static readonly DependencyProperty IsDepLinesReadOnlyProperty = DependencyProperty.Register("IsDepLinesReadOnly", typeof(bool), typeof(GanttTable),
          new PropertyMetadata(false));
        public static readonly DependencyProperty IsEffortReadOnlyProperty = DependencyProperty.Register("IsEffortReadOnly", typeof(bool), typeof(GanttTable),
          new PropertyMetadata(false));
        public static readonly DependencyProperty IsProgressPercentReadOnlyProperty = DependencyProperty.Register("IsProgressPercentReadOnly", typeof(bool), typeof(GanttTable),
          new PropertyMetadata(false));
        public static readonly DependencyProperty IsStartTimesReadOnlyProperty = DependencyProperty.Register("IsStartTimesReadOnly", typeof(bool), typeof(GanttTable),
          new PropertyMetadata(false));
        /// <summary>
        /// No default value and no change callback, so GanttResources stays null until a collection
        /// is assigned.
        /// </summary>
        public static readonly DependencyProperty GanttResourcesProperty = DependencyProperty.Register("GanttResources", typeof(GanttResourcesCollection), typeof(GanttTable),
          new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// Filled lazily by the GanttControl property and reused on later reads.
        /// </summary>
        private GanttControl _gcontrol;
        private RowDragDropTracker _dndTracker;
        /// <summary>
        /// Set after the first OnLoaded, so the ancestor control is told about this table only
        /// once, even if Loaded fires again.
        /// </summary>
        private bool _tloaded;
        /// <summary>
        /// Both fields are reset at the start of each cell edit and set when a start or end time
        /// cell commits.
        /// </summary>
        DataGridRow editingRow;
        bool timeEdited;
        /// <summary>
        /// The column fields are assigned by position in OnApplyTemplate. They stay null until
        /// then, so UpdateColHeadersText, and UpdateLocalizedStrings through it, must only run
        /// after the template has been applied.
        /// </summary>
        private DataGridColumn idCol;
        private DataGridColumn nameCol;
        private DataGridColumn startCol;
        private DataGridColumn endCol;
        private DataGridColumn effortCol;
        private DataGridColumn progCol;
        private DataGridColumn resCol;
        private DataGridColumn predCol;

        /// <summary>
        /// Initializes a new instance of the GanttTable class.
        /// </summary>
        public GanttTable()
        {
            // Goes through the overridden setter, which stores the value in the base class without
            // touching GanttControl.
            EnableDropAsChild = false;
        }

        /// <summary>
        /// Searches the visual ancestors on each read until a GanttControl is found, then keeps
        /// returning the cached instance. The result is null at design time or when the table is
        /// not inside a GanttControl.
        /// </summary>
        protected GanttControl GanttControl
        {
            get
            {
                if (_gcontrol == null)
                {
                    _gcontrol = this.FindAncestor<GanttControl>();
                }
                return _gcontrol;
            }
        }

        /// <summary>
        /// Headers are refreshed before the base class updates its own strings, so both parts use
        /// the same language.
        /// </summary>
        public override void UpdateLocalizedStrings()
        {
            UpdateColHeadersText();
            base.UpdateLocalizedStrings();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool EnableDropAsChild
        {
            get
            {
                // While a model is attached and the ActionManager is recording actions, dropping
                // rows as children is reported as disabled, whatever value was stored. Reading
                // this property needs an ancestor GanttControl, because GanttControl is
                // dereferenced without a null check.
                if (GanttControl.Model != null && GanttControl.ActionManager.EnableRecordingActions)
                {
                    return false;
                }
                return base.EnableDropAsChild;
            }
            set
            {
                base.EnableDropAsChild = value;
            }
        }

        /// <summary>
        /// The base handler runs on every load, but the rest of this method runs only once because
        /// of _tloaded.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            if (_tloaded)
            {
                return;
            }
            GanttControl gcontrol = this.FindAncestor<GanttControl>();
            // this will be null at design time
            if (gcontrol != null)
            {
                gcontrol.NotifyGanttTableLoad(this);
            }
            _tloaded = true;
        }

        #region Resources

        /// <summary>
        /// The resources to be used. Each activity in the gantt control has a 
        /// GanttResources collection as one of its properties, as well as a string 'ResourceNames',
        /// which is a comma-separated list of user names. In order for user names to be properly validated,
        /// they should be added to this GanttResources collection.
        /// </summary>
        public GanttResourcesCollection GanttResources
        {
            get { return (GanttResourcesCollection)GetValue(GanttResourcesProperty); }
            set { SetValue(GanttResourcesProperty, value); }
        }
        #endregion

        #region line editing
        // If IsDepLinesReadOnly is false, users should be able to edit the predecessors list
        // inside a GanttTable. If true, it cannot be edited from a GanttTable.
        public bool IsDepLinesReadOnly
        {
            get { return (bool)GetValue(IsDepLinesReadOnlyProperty); }
            set { SetValue(IsDepLinesReadOnlyProperty, value); }
        }

        // If IsEffortReadOnly is true, users should not be able to directly edit an
        // activity's effort value inside a GanttTable.
        public bool IsEffortReadOnly
        {
            get { return (bool)GetValue(IsEffortReadOnlyProperty); }
            set { SetValue(IsEffortReadOnlyProperty, value); }
        }

        // If IsProgressPercentReadOnly is true, users should not be able to directly edit an
        // activity's progress percent value inside a GanttTable.
        public bool IsProgressPercentReadOnly
        {
            get { return (bool)GetValue(IsProgressPercentReadOnlyProperty); }
            set { SetValue(IsProgressPercentReadOnlyProperty, value); }
        }

        // If IsStartTimesReadOnly is true, users should not be able to edit an
        // activity's start time and end time values inside a GanttTable.
        public bool IsStartTimesReadOnly
        {
            get { return (bool)GetValue(IsStartTimesReadOnlyProperty); }
            set { SetValue(IsStartTimesReadOnlyProperty, value); }
        }

        #endregion

        #region Dependencies/constraints editor

        /// <summary>
        /// Start and end headers come from the two properties below, which fall back to localized
        /// text. For example, if ProgressString localizes to "Progress", the progress header
        /// becomes "Progress %".
        /// </summary>
        private void UpdateColHeadersText()
        {
            idCol.Header = LocalizedStrings.GetLocalizedString("IDString");
            nameCol.Header = LocalizedStrings.GetLocalizedString("NameString");
            startCol.Header = StartTimeColumnHeaderText;
            endCol.Header = EndTimeColumnHeaderText;
            effortCol.Header = LocalizedStrings.GetLocalizedString("EffortString");
            progCol.Header = String.Format("{0} %", LocalizedStrings.GetLocalizedString("ProgressString"));
            resCol.Header = LocalizedStrings.GetLocalizedString("ResourcesString");
            predCol.Header = LocalizedStrings.GetLocalizedString("PredecessorsString");
        }

        /// <summary>
        /// An empty value means "use the localized StartTimeString"; setting null or empty restores
        /// that fallback. A new value reaches the header only when UpdateColHeadersText runs again.
        /// </summary>
        private string _startTimeColumn = string.Empty;
        public string StartTimeColumnHeaderText
        {
            get
            {
                if (String.IsNullOrEmpty(_startTimeColumn))
                {
                    return LocalizedStrings.GetLocalizedString("StartTimeString");
                }
                return _startTimeColumn;
            }
            set
            {
                _startTimeColumn = value;
            }
        }

        /// <summary>
        /// Same fallback rule as the start header, with EndTimeString as the localized default.
        /// </summary>
        private string _endTimeColumn = string.Empty;
        public string EndTimeColumnHeaderText
        {
            get
            {
                if (String.IsNullOrEmpty(_endTimeColumn))
                {
                    return LocalizedStrings.GetLocalizedString("EndTimeString");
                }
                return _endTimeColumn;
            }
            set
            {
                _endTimeColumn = value;
            }
        }

        /// <summary>
        /// Clears the per-edit state so a cancelled or non-time edit does not leave values from an
        /// earlier commit.
        /// </summary>
        protected override void OnBeginningEdit(DataGridBeginningEditEventArgs e)
        {
            base.OnBeginningEdit(e);
            editingRow = null;
            timeEdited = false;
        }


        protected override void OnCellEditEnding(DataGridCellEditEndingEventArgs e)
        {
            base.OnCellEditEnding(e);

            // Cancelled edits are ignored; only commits can change PreferredStartTime.
            if (e.EditAction == DataGridEditAction.Commit)
            {
                // Time columns are identified by comparing header text with the current header
                // properties. A header changed by any other route would stop this match.
                if (e.Column.Header.ToString() == StartTimeColumnHeaderText || 
                    e.Column.Header.ToString() == EndTimeColumnHeaderText)
                {
                    timeEdited = true;
                    editingRow = e.Row;
                    // Assumes every row's DataContext is an IActivityView; any other type throws
                    // an InvalidCastException here.
                    IActivity activity = ((IActivityView)e.Row.DataContext).Activity;

                    // The editing element may be the picker itself or a ContentPresenter whose
                    // first visual child is the picker, so both shapes are checked in turn.
                    FrameworkElement child = null;
                    if (e.EditingElement is ContentPresenter)
                        child = (VisualTreeHelper.GetChild(e.EditingElement, 0)) as FrameworkElement;
                    // DateTime.MinValue marks "no picker recognised"; in that case nothing is
                    // written back.
                    DateTime time = DateTime.MinValue;
                    if (e.EditingElement is DateTimePicker)
                    {
                        time = ((DateTimePicker)e.EditingElement).SelectedDateTime;
                    }
                    else if (e.EditingElement is DatePicker)
                    {
                        // A DatePicker with no date falls back to today's midnight, taken from the
                        // local clock but marked with DateTimeKind.Utc.
                        time = ((DatePicker)e.EditingElement).SelectedDate.HasValue ? ((DatePicker)e.EditingElement).SelectedDate.Value : new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
                    }
                    else if (child is DateTimePicker)
                    {
                        time = ((DateTimePicker)child).SelectedDateTime;
                    }
                    else if (child is DatePicker)
                    {
                        time = ((DatePicker)child).SelectedDate.HasValue ? ((DatePicker)child).SelectedDate.Value : new DateTime(DateTime.Today.Ticks, DateTimeKind.Utc);
                    }

                    if (time != DateTime.MinValue)
                    {
                        // The activity's current PreferredStartTime is kept in the CellChangeInfo
                        // before it is overwritten below. CreateAction later uses this Tag as the
                        // old preferred start in the undo action.
                        if (e.EditingElement.Tag != null && e.EditingElement.Tag is CellChangeInfo)
                        {
                            (e.EditingElement.Tag as CellChangeInfo).Tag = activity.PreferredStartTime;
                        }
                        // Only the start column writes PreferredStartTime; the end column's value
                        // reaches EndTime through its binding.
                        if (e.Column.Header.ToString() == StartTimeColumnHeaderText)
                            activity.PreferredStartTime = time; 
                    }
                }
            }
        }

        /// <summary>
        /// Turns on change tracking for every edit in this table; there is no per-column or
        /// per-state switch.
        /// </summary>
        protected override bool IsChangeTrackingEnabled()
        {
            return true;
        }

        /// <summary>
        /// Maps a tracked cell change to an undoable action. Substring(9) removes the
        /// nine-character prefix, so "Activity.StartTime" becomes "StartTime"; the property name
        /// must therefore have at least nine characters. Start and end time edits pass the new
        /// value, the preferred old start (the Tag saved during commit, or else the old value) and
        /// the old value. Any other "Activity." property goes to a generic activity action under
        /// the stripped name, and anything else is treated as a property of the view itself and
        /// passed unchanged.
        /// </summary>
        internal override IAction CreateAction(CellChangeInfo changeInfo)
        {
            IActivityView activityView = changeInfo.Source as IActivityView;
            string property = changeInfo.Property;
            string postfix = property.Substring(9);
            if (postfix == "StartTime")
            {
                return new SetStartTimeAction(GanttControl, activityView.Activity,
                  (DateTime)changeInfo.GetCurrentValue(),
                  (changeInfo.Tag == null) ? (DateTime)changeInfo.GetOldValue():(DateTime)changeInfo.Tag,
                  (DateTime)changeInfo.GetOldValue(), true);
            }
            else if (postfix == "EndTime")
            {
                return new SetEndTimeAction(GanttControl, activityView.Activity,
                  (DateTime)changeInfo.GetCurrentValue(),
                  (changeInfo.Tag == null) ? (DateTime)changeInfo.GetOldValue() : (DateTime)changeInfo.Tag,
                  (DateTime)changeInfo.GetOldValue(), true);
            }
            else if (property.IndexOf("Activity.") == 0)
            {
                return new GenericActivityChangeActionInGrid(GanttControl.Model, activityView.Activity.ID,
                    postfix,
                    changeInfo.GetOldValue(),
                    changeInfo.GetCurrentValue(),
                    true);
            }
            else
            {
                return new GenericActivityViewChangeActionInGrid(GanttControl, GanttControl.Model, activityView.Activity.ID,
                  property,
                  changeInfo.GetOldValue(),
                  changeInfo.GetCurrentValue(),
                  true);
            }
        }

        /// <summary>
        /// Each action goes to the owning control's ActionManager, so undo history is shared with
        /// the GanttControl.
        /// </summary>
        protected override void AddActionToManager(IAction action)
        {
            GanttControl.ActionManager.RecordAction(action);
        }

        /// <summary>
        /// Records an action that sets the expanded state to the opposite of curState. The method
        /// returns true in every case and does not toggle the row itself.
        /// </summary>
        internal override bool ProcessExpanderCueClick(bool curState, DataGridRow row)
        {
            IActivityView view = row.DataContext as IActivityView;
            GanttControl.ActionManager.RecordAction(new ExpandCollapseActivityViewAction(GanttControl, view, !curState));
            return true;
        }

        /// <summary>
        /// Needs at least eight columns, in the order ID, name, start, end, effort, progress,
        /// resources, predecessors. Headers are set before the GanttControl is notified, and the
        /// base template logic runs last.
        /// </summary>
        public override void OnApplyTemplate()
        {
            idCol = this.Columns[0];
            nameCol = this.Columns[1];
            startCol = this.Columns[2];
            endCol = this.Columns[3];
            effortCol = this.Columns[4];
            progCol = this.Columns[5];
            resCol = this.Columns[6];
            predCol = this.Columns[7];

            UpdateColHeadersText();
            GanttControl gcontrol = this.FindAncestor<GanttControl>();
            if (gcontrol != null)
            {
                gcontrol.NotifyGanttTableTemplateApplied(this);
            }
            base.OnApplyTemplate();
        }

        #endregion

        #region implementation of UpdateLayout

        /// <summary>
        /// Each row listens to its activity's change list and binds FontWeight to IsParent through
        /// BoolToBoldConverter. With SyncRowBackgrounds on, a row with no DataGridCell yet waits
        /// for its Loaded event before background bindings are set, while a row that already has
        /// cells is bound immediately.
        /// </summary>
        protected override void OnLoadingRow(DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            SetupLatestPropChangesListListening(row);
            Binding b = new Binding("IsParent");
            b.Converter = new ValueConverters.BoolToBoldConverter();
            row.SetBinding(DataGridRow.FontWeightProperty, b);
            if (GanttBase.SyncRowBackgrounds)
            {
                if (row.GetChild<DataGridCell>(false) == null) //first time
                {
                    row.Loaded += row_Loaded;
                }
                else
                {
                    SetupBackgroundBindings(row);
                }
            }
            // The base handler runs only after the subscriptions and bindings are in place.
            base.OnLoadingRow(e);
        }

        /// <summary>
        /// The row is stored in the list's Tag as a cache for GetMatchingRow. Entries already in
        /// the list are highlighted at once. Each name is lowercased and prefixed, so "StartTime"
        /// becomes the lookup key "activity.starttime".
        /// </summary>
        private void SetupLatestPropChangesListListening(DataGridRow row)
        {
            IActivity activity = (row.DataContext as IActivityView).Activity;
            // This code takes care of the logical double-binding problem that might occur
            // where the Table is expecting the new value, but the underlying Activity
            // has an old (cached) value.  By listening to the latestPropertyChanges list
            // of the activity, and highlighting/unhighlighting cells accordingly, we can get 
            // around this problem.
            activity.LatestPropertyChanges.CollectionChanged += LatestPropertyChanges_CollectionChanged;
            activity.LatestPropertyChanges.Tag = row;
            foreach (string name in activity.LatestPropertyChanges)
            {
                string propName = "activity." + name.ToLower();
                DataGridColumn column = this.GetColumnFromPropertyName(propName);
                if (column != null)
                {
                    SetCellHighlight(row, column);
                }
            }
        }

        /// <summary>
        /// Removed names are handled only while the list still has a cached row. Added names are
        /// always handled, and for them GetMatchingRow may search the visible rows.
        /// </summary>
        private void LatestPropertyChanges_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            LatestPropertyChangesList list = sender as LatestPropertyChangesList;
            if (e.OldItems != null && list.Tag != null)
            {
                ProcessPropertyChangeListCCNotification(list, e.OldItems, false);
            }
            if (e.NewItems != null)
            {
                ProcessPropertyChangeListCCNotification(list, e.NewItems, true);
            }
        }

        /// <summary>
        /// The third argument is true for added names, which are highlighted, and false for removed
        /// names, whose highlight is cleared. The row is looked up only when a name maps to a
        /// column, and at most once per batch. If no row is found, the rest of the batch is
        /// dropped.
        /// </summary>
        private void ProcessPropertyChangeListCCNotification(LatestPropertyChangesList list, System.Collections.IList items, bool addedOrRemoved)
        {
            // Highlight cells to notify user that the original value cached by DataGrid can be
            // off because it was changed by another part of the application
            DataGridRow rowFound = null;
            foreach (string name in items)
            {
                string propName = "activity." + name.ToLower();
                DataGridColumn column = this.GetColumnFromPropertyName(propName);
                if (column != null)
                {
                    if (rowFound == null)
                    {
                        rowFound = GetMatchingRow(list, addedOrRemoved);
                        if (rowFound == null)
                        {
                            return;
                        }
                    }
                    if (addedOrRemoved)
                    {
                        SetCellHighlight(rowFound, column);
                    }
                    else
                    {
                        ClearCellHighlight(rowFound, column);
                    }
                }
            }
        }

        private void ClearCellHighlight(DataGridRow row, DataGridColumn column)
        {
            DataGridCell cell = GetDataGridCell(row, column);
            if (cell != null)
            {
                // ClearValue removes the local brush, so the cell goes back to its styled
                // background instead of a fixed colour.
                cell.ClearValue(Control.BackgroundProperty);
            }
        }

        /// <summary>
        /// Clears the local background on the cell of every column in the row, not only the
        /// highlighted ones.
        /// </summary>
        private void ClearAllCellHighlights(DataGridRow row)
        {
            foreach (DataGridColumn column in this.Columns)
            {
                DataGridCell cell = (column.GetCellContent(row)).FindAncestor<DataGridCell>();
                if (cell != null)
                {
                    cell.ClearValue(Control.BackgroundProperty);
                }
            }
        }

        private void SetCellHighlight(DataGridRow row, DataGridColumn column)
        {
            DataGridCell cell = GetDataGridCell(row, column);
            if (cell != null)
            {
                // An opaque light blue brush, created anew for each highlighted cell.
                cell.Background = new SolidColorBrush(Color.FromArgb(255, 219, 228, 255));
            }
        }

        /// <summary>
        /// Tries the content's direct parent first and otherwise walks up the ancestors. Returns
        /// null when the column is null or the cell content does not exist.
        /// </summary>
        private DataGridCell GetDataGridCell(DataGridRow row, DataGridColumn column)
        {
            DataGridCell result = null;
            if (column != null)
            {
                FrameworkElement content = column.GetCellContent(row);
                if (content != null)
                {
                    if (content.Parent is DataGridCell)
                    {
                        result = content.Parent as DataGridCell;
                    }
                    else
                    {
                        result = content.FindAncestor<DataGridCell>();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The cached row in list.Tag counts only if its DataContext is a view of the list's
        /// ParentActivity, because rows can be reused for other data. A non-null DataContext that
        /// is not an IActivityView ends the lookup with null, skipping the search.
        /// </summary>
        private DataGridRow GetMatchingRow(LatestPropertyChangesList list, bool searchUI)
        {
            DataGridRow row = null;
            // Start by trying to use rowcache if possible, which is faster
            if (list.Tag != null)
            {
                row = list.Tag as DataGridRow;
                if (row.DataContext != null && !(row.DataContext is IActivityView))
                {
                    return null;
                }
                if (row.DataContext == null || ((IActivityView)row.DataContext).Activity != list.ParentActivity)
                {
                    row = null;
                }
            }
            // When searchUI is true (added names), the realised rows are scanned, and a match is
            // stored back in list.Tag so later notifications can use the cache. Removals pass
            // false and rely on the cache alone.
            if (row == null && searchUI)
            {
                // Search visual children of grid
                foreach (DataGridRow chRow in RowsPresenter.Children)
                {
                    IActivityView chView = chRow.DataContext as IActivityView;
                    if (chView != null && chView.Activity == list.ParentActivity)
                    {
                        list.Tag = chRow;
                        row = chRow;
                        break;
                    }
                }
            }

            return row;
        }

        /// <summary>
        /// Only GanttActivityView contexts are detached: the handler is removed, highlights are
        /// cleared if a row was cached, the cache is reset, and the three view properties used by
        /// the background bindings are cleared. row_Loaded is detached for every row, whatever its
        /// context.
        /// </summary>
        protected override void OnUnloadingRow(DataGridRowEventArgs e)
        {
            DataGridRow row = e.Row;
            GanttActivityView view = row.DataContext as GanttActivityView;
            if (view != null)
            {
                IActivity activity = view.Activity;
                activity.LatestPropertyChanges.CollectionChanged -= LatestPropertyChanges_CollectionChanged;
                if (activity.LatestPropertyChanges.Tag != null)
                {
                    ClearAllCellHighlights(row);
                }
                activity.LatestPropertyChanges.Tag = null;

                view.ClearValue(GanttActivityView.BackgroundProperty);
                view.ClearValue(GanttActivityView.SelectionFillProperty);
                view.ClearValue(GanttActivityView.SelectionFillOpacityProperty);
            }
            row.Loaded -= row_Loaded;

            base.OnUnloadingRow(e);
        }

        /// <summary>
        /// Stays attached until the row unloads, so the background bindings are set again on each
        /// Loaded event of the row.
        /// </summary>
        private void row_Loaded(object sender, RoutedEventArgs e)
        {
            DataGridRow row = sender as DataGridRow;
            SetupBackgroundBindings(row);
        }
        private void SetupBackgroundBindings(DataGridRow row)
        {
            // Passes the view and its three brush-related properties to the shared base helper
            // that binds the row background.
            SetupBackgroundBindingsCommon(row, row.DataContext as GanttActivityView,
                GanttActivityView.BackgroundProperty, GanttActivityView.SelectionFillProperty, GanttActivityView.SelectionFillOpacityProperty);
        }
        #endregion

        #region Drag-and-drop row support
        /// <summary>
        /// Clears the selection and then selects again only the previously selected views that are
        /// still in the flat list, so views removed by the drag are dropped. ItemsSource must be a
        /// GanttFlatActivitiesList.
        /// </summary>
        public override void PostDrag(List<object> previousSelectedItems)
        {
            if (SelectedItems != null)
            {
                SelectedItems.Clear();
            }
            GanttFlatActivitiesList list = this.ItemsSource as GanttFlatActivitiesList;
            foreach (IActivityView view in previousSelectedItems)
            {
                if (list.IndexOf(view) != -1)
                {
                    SelectedItems.Add(view);
                }
            }
        }


        /// <summary>
        /// This public entry records no undo action; the internal override below asks for one.
        /// </summary>
        public void InsertRowsAsChild(int start, int count, int dest)
        {
            InsertRowsAsChildInternal(start, count, dest, false);
        }

        internal override void DoInsertRowsAsChild(int start, int count, int dest)
        {
            InsertRowsAsChildInternal(start, count, dest, true);
        }

        /// <summary>
        /// DelayUpdates is in effect for the whole operation. If the destination is an expanded
        /// parent with children, the block is placed below its last descendant, unless that
        /// descendant is inside the block. For example, start 5, count 3 and last descendant 6
        /// gives 5 ≤ 6 ≤ 7, so nothing moves. Otherwise the rows go below dest and are then
        /// indented under it. That branch calls gcontrol.MoveRows directly in both modes.
        /// </summary>
        internal void InsertRowsAsChildInternal(int start, int count, int dest, bool createAction)
        {
            using (DelayUpdates du = new DelayUpdates())
            {
                GanttControl gcontrol = this.FindAncestor<GanttControl>();
                int newCount; int newDest;
                IActivityView activityView = gcontrol.ActivityViews[dest];
                if (activityView.Activity.ChildActivities.Count > 0 && activityView.IsExpanded)
                {
                    // destination is last descendant
                    int lastDescendantRowIndex = gcontrol.GetIndexOfLastDescendant(activityView);
                    if (lastDescendantRowIndex >= start && lastDescendantRowIndex <= start + count - 1)
                    {
                        // Just Do Nothing. Other option is to only Move the top element, but that
                        // would mess up when multiple rows are present in the initial list
                        return;
                    }
                    if (createAction)
                    {
                        DoMoveRows(start, count, lastDescendantRowIndex);
                    }
                    else
                    {
                        // A block of zero rows after the control's adjustment means nothing moved,
                        // so the flat list is left alone.
                        gcontrol.MoveRows(start, count, lastDescendantRowIndex, activityView, out newCount, out newDest);
                        if (newCount > 0)
                        {
                            PostMove(start, newCount, newDest);
                        }
                    }
                }
                else
                {
                    gcontrol.MoveRows(start, count, dest, null, out newCount, out newDest);
                    if (newCount > 0)
                    {
                        int movedIndex = PostMove(start, newCount, newDest);
                        // Indent levels of the moved rows are recorded right after the move. A row
                        // whose level still matches was not shifted by an earlier Indent in this
                        // loop, so it is indented now. Rows with a different level were carried
                        // along with an indented parent and are stepped over.
                        int[] levels = new int[newCount];
                        for (int i = 0; i < newCount; i++)
                        {
                            levels[i] = gcontrol.ActivityViews[i + movedIndex].IndentLevel;
                        }
                        int realDest = movedIndex;
                        for (int i = movedIndex; i < movedIndex + newCount; i++)
                        {
                            int oldAvNo = gcontrol.ActivityViews.Count;
                            if (gcontrol.ActivityViews[realDest].IndentLevel == levels[i - movedIndex])
                            {
                                gcontrol.Indent(gcontrol.ActivityViews[realDest]);
                                // If Indent changed the number of views, realDest stays where it
                                // is and i skips ahead. For example, if the count goes from 10 to
                                // 8, i grows by 1 here plus 1 from the loop.
                                if (oldAvNo == gcontrol.ActivityViews.Count)
                                {
                                    realDest++;
                                }
                                else
                                {
                                    i += oldAvNo - gcontrol.ActivityViews.Count - 1;
                                }
                            }
                            else
                            {
                                realDest++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Public form with no parent hint; the adjusted count and destination are thrown away.
        /// </summary>
        public void MoveRows(int start, int count, int insertBelowIndex)
        {
            int adjustedCount, adjustedDest;
            MoveRows(start, count, insertBelowIndex, null, out adjustedCount, out adjustedDest);
        }

        /// <summary>
        /// Records a MoveRowsAction instead of moving directly, so the move can be undone.
        /// </summary>
        internal override void DoMoveRows(int start, int count, int insertBelowIndex)
        {
            GanttControl.ActionManager.RecordAction(
                new MoveRowsAction(GanttControl, start, count, insertBelowIndex));
        }

        /// <summary>
        /// The control first moves the activities and reports the adjusted block. PostMove then
        /// makes the same move in the flat list, but only when at least one row moved.
        /// </summary>
        internal void MoveRows(int start, int count, int insertBelowIndex, IActivityView parentHint, out int adjustedCount, out int adjustedDest)
        {
            using (DelayUpdates du = new DelayUpdates())
            {
                GanttControl gcontrol = this.FindAncestor<GanttControl>();
                gcontrol.MoveRows(start, count, insertBelowIndex, parentHint, out adjustedCount, out adjustedDest);
                if (adjustedCount > 0)
                {
                    PostMove(start, adjustedCount, adjustedDest);
                }
            }
        }

        /// <summary>
        /// If the scroll bar is within two row heights of its maximum, the view jumps to the first
        /// item before the move. Afterwards it scrolls to the last moved row and then to the first
        /// one, so the block ends up in view. adjustedDest is an insert-below index, so 4 becomes
        /// insertion position 5. The returned index is where the moved block now starts.
        /// </summary>
        private int PostMove(int start, int adjustedCount, int adjustedDest)
        {
            GanttFlatActivitiesList list = this.ItemsSource as GanttFlatActivitiesList;
            bool doAgain = false;
            if (VerticalScrollBar.Value > VerticalScrollBar.Maximum - (RowHeight * 2))
            {
                doAgain = true;
            }
            if (doAgain)
            {
                // This will ensure that the view doesn't just stay where it is,
                // and show nothing at all in view, but instead, jumps to the beginning
                // and then moves to the place where the actual rows are.
                this.ScrollIntoView(list[0], null);
            }
            adjustedDest++;
            int movedIndex = list.Move(start, adjustedCount, adjustedDest);
            if (doAgain)
            {
                this.ScrollIntoView(list[movedIndex + adjustedCount - 1], null);
                this.ScrollIntoView(list[movedIndex], null);
            }
            return movedIndex;
        }

        /// <summary>
        /// Gaps in the selection are filled first, so the count passed to the control is the size
        /// of the filled selection, not the count argument.
        /// </summary>
        public override void OnBeforeDragStart(int start, int count)
        {
            base.OnBeforeDragStart(start, count);
            FlattenSelection();
            GanttControl gcontrol = this.FindAncestor<GanttControl>();
            gcontrol.OnBeforeDragStart(start, SelectedItems.Count);
        }

        // Ensures that selection doesn't go all over the place while dragging
        private void FlattenSelection()
        {
            // Finds the lowest and highest selected indexes. If fewer items are selected than that
            // span holds, the gaps are added; for example, a selection of rows 2, 3 and 6 has span
            // 5 and count 3, so rows 4 and 5 are added. In Single selection mode a gapped
            // selection cannot be filled, so an exception is thrown instead.
            int start = int.MaxValue; int end = int.MinValue;
            GanttFlatActivitiesList list = this.ItemsSource as GanttFlatActivitiesList;
            foreach (IActivityView view in SelectedItems)
            {
                int index = list.IndexOf(view);
                if (index < start)
                {
                    start = index;
                }
                if (index > end)
                {
                    end = index;
                }
            }
            if (SelectedItems.Count < (end - start + 1))
            {
                if (SelectionMode == DataGridSelectionMode.Single)
                {
                    throw new Exception("Dragging feature requires selecting multiple rows, but the SelectionMode is set to Single. This is not supported. Set SelectionMode to Multiple or turn on dragging feature.");
                }
                // insert/select the 'gaps'
                for (int i = start; i <= end; i++)
                {
                    IActivityView view = list[i];
                    if (!SelectedItems.Contains(view))
                    {
                        SelectedItems.Add(view);
                    }
                }
            }
        }
        #endregion

        #region IGanttTable Members

        /// <summary>
        /// These explicit interface members only forward to the matching DataGrid members, so
        /// callers using IGanttTable see the same selection, events and sizes as direct callers.
        /// </summary>
        DataGridSelectionMode IGanttTable.SelectionMode
        {
            get
            {
                return this.SelectionMode;
            }
            set
            {
                this.SelectionMode = value;
            }
        }

        event SelectionChangedEventHandler IGanttTable.SelectionChanged
        {
            add { this.SelectionChanged += value; }
            remove { this.SelectionChanged -= value; }
        }

        event EventHandler IGanttTable.LayoutUpdated
        {
            add { this.LayoutUpdated += value; }
            remove { this.LayoutUpdated -= value; }
        }

        object IGanttTable.SelectedItem
        {
            get
            {
                return this.SelectedItem;
            }
            set
            {
                this.SelectedItem = value;
            }
        }

        IList IGanttTable.SelectedItems
        {
            get { return this.SelectedItems; }
        }

        double IGanttTableBase.RowHeaderWidth
        {
            get
            {
                return this.RowHeaderWidth;
            }
            set
            {
                this.RowHeaderWidth = value;
            }
        }

        double IGanttTableBase.ColumnHeaderHeight
        {
            get
            {
                return this.ColumnHeaderHeight;
            }
            set
            {
                this.ColumnHeaderHeight = value;
            }
        }

        /// <summary>
        /// Read-only through the interface; ItemsSource can be assigned only through the DataGrid
        /// property itself.
        /// </summary>
        IEnumerable IGanttTableBase.ItemsSource
        {
            get
            {
                return this.ItemsSource;
            }
        }

        #endregion
    }
}
