/*
 * Code-behind for a reporting page that shows ReportingRecord rows in a Telerik RadGridView and
 * passes edits, deletes, date changes and cleanup on to a ReportingViewModel. The last cell of
 * each row holds a DpiImage whose IconName also serves as state. While it is not "Delete", it
 * shows a save icon with a hover variant. Once the row finishes editing or is selected, it becomes
 * a delete button whose visibility follows the row's hover and selection rectangles. Deleting is
 * blocked from the start of a cell edit until the row edit ends. Column widths are restored on
 * Loaded and saved on Unloaded and when the parent window closes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using Microsoft.Extensions.DependencyInjection;
using Ru.SYRELIN.Localization;
using Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Controls.Controls;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.WpfTools.Extensions;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;

namespace Elvedex.SYRELIN.Application.View.TaskDashBoard
{
    using Navigation;

    /// <summary>
    /// Логика взаимодействия для ReportingView.xaml
    /// </summary>
    public partial class ReportingView:IClosablePage, IProgressBar
    {
        /// <summary>
        /// Records whose row already has visibility handlers attached. It works as a set, since the
        /// value is always true, so that repeated size changes don't subscribe the same rectangles
        /// again. Entries are never removed.
        /// </summary>
        private readonly Dictionary<ReportingRecord, bool> _milledtems = new Dictionary<ReportingRecord, bool>();

        /// <summary>
        /// The model the page shows; the grid's Unloaded handler still reaches it after the host
        /// has dropped the DataContext.
        /// </summary>
        private ReportingViewModel _shownViewModel;
        
        public ReportingView()
        {
            InitializeComponent();
        }
    
        #region IClosablePage

        public void OnParentWindowClosing()
        {
           // The Unloaded handler calls the same method, so the widths may be written twice. The
           // second write stores the same widths again.
           SaveUiSettings();
        }
        #endregion

        #region Properties

        /// <summary>
        /// ViewModel отчета
        /// </summary>
        public ReportingViewModel ViewModel => (ReportingViewModel)DataContext;

        #endregion

        #region GridViewDataControl_EventHandlers

        private void GridViewDataControl_OnAddingNewDataItem(object sender, GridViewAddingNewEventArgs e)
        {
            var dataControl = e.OwnerGridViewItemsControl;
            // Starts entry of a grid-added row at its leftmost cell, the same column
            // AddNewRecordButton_OnClick sets for rows added by the button.
            dataControl.CurrentColumn = e.OwnerGridViewItemsControl.Columns[0];
        }

        private async void GridViewDataControl_OnRowEditEnded(object sender, GridViewRowEditEndedEventArgs e)
        {
            if (e.NewData is ReportingRecord record)
            {
                // Real efforts are recalculated only for records that have an Activity. Other
                // records still get deletion re-enabled below.
                if (record.Activity != null)
                {

                    var id = record.Activity.Id;
                    await ViewModel.UpdateRealEfforts(id);
                }
            }

            // Undoes RadGridView_OnBeginningEdit. This runs after the awaited update, so delete
            // stays blocked while efforts are recalculated.
            ViewModel.CanDelete = true;
            // Switching the last cell's image to the delete icon marks the row as committed. This
            // also stops the hover icon swap in DeleteButton_OnMouseEnter and
            // DeleteButton_OnMouseLeave.
            var bt = e.Row
                .Cells.LastOrDefault()
                .FindChildByType<DpiImage>();
            if (bt != null)
            {
               ChangeTemplate(bt);
            }
        }

       
        private void RadGridView_OnBeginningEdit(object sender, GridViewBeginningEditRoutedEventArgs e)
        {
            // Blocks deletion for the whole edit. RowEditEnded is the only handler here that sets
            // it back.
            ViewModel.CanDelete = false;
        }

        private async void AddNewRecordButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The view model builds the record first. AddNewItem then inserts it as a new grid
            // item, and BeginEdit opens it in column 0, so RowEditEnded later handles it like any
            // other edited row.
            var rec = await ViewModel.CreateNewRecordAsync();
            RadGridView.Items.AddNewItem(rec);
            RadGridView.CurrentColumn = RadGridView.Columns[0];
            RadGridView.BeginEdit();
        }

        private async void DeleteButton_OnClick(object sender, RoutedEventArgs e)
        {
            var row = (sender as DpiImage)?.ParentOfType<GridViewRow>();
            if (row != null)
            {
                // Making the clicked row current and selected before the command ties the deletion
                // to that row, even if another row was selected.
                row.IsCurrent = true;
                row.IsSelected = true;
                await ViewModel.OnDeleteCommand(row.Item);
            }
            // Any pending edit is cancelled after the delete, and also when the sender is not
            // inside a row.
            RadGridView.CancelEdit();
        }

        private static void ChangeTemplate(DpiImage button)
        {
            // "Delete" is the state flag read by the hover handlers and by
            // SetNotifyToButtonVisibility. Once it is set, nothing here sets it back.
            button.IconName = "Delete";
            button.ToolTip = Ru.SYRELIN.Localization.Properties.Resources.Remove;
        }

        private void SetNotifyToButtonVisibility(ReportingRecord item)
        {
            // Each record is hooked at most once. A record is recorded only after both rectangles
            // were found, so the earlier returns let a later size change try it again.
            if (_milledtems.ContainsKey(item))
                return;
            var row = RadGridView.GetRowForItem(item);
            var button = row?
                .ChildrenOfType<GridViewCell>()
                .LastOrDefault()
                .FindChildByType<DpiImage>();
            if (button == null)
                return;
            // The rectangles are found by name in the row's template. If either is missing, the
            // button keeps its current visibility.
            var rectangleOver = row.ChildrenOfType<Rectangle>().FirstOrDefault(r => r.Name == "Background_Over");
            if (rectangleOver == null)
                return;
            rectangleOver.IsVisibleChanged += (s, args) =>
            {
                // The button copies the rectangle's visibility only in delete mode, so a delete
                // icon shows only while the row is hovered or selected. A save icon is left
                // untouched.
                if(button.IconName == "Delete")
                    button.Visibility = rectangleOver.Visibility;
            };
            var rectangleSelected = row.ChildrenOfType<Rectangle>().FirstOrDefault(r => r.Name == "Background_Selected");
            if (rectangleSelected == null)
                return;
            rectangleSelected.IsVisibleChanged += (s, args) =>
            {
                if(button.IconName == "Delete")
                    button.Visibility = rectangleSelected.Visibility;
            };
            _milledtems.Add(item,true);
        }

        private void RadGridView_OnSizeChanged(object sender, SizeChangedEventArgs e)
        { 
            // Hooking is retried on every size change. Records already in _milledtems return at
            // once. The foreach casts each item to ReportingRecord and throws for any other type.
            if(!e.HeightChanged && !e.WidthChanged)
                return;
            foreach (ReportingRecord item in RadGridView.Items)
            {
                SetNotifyToButtonVisibility(item);
            }
        }

        private void RadGridView_OnSelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            // Only the first newly selected item gets the delete icon. Deselected rows keep
            // whatever icon they had.
            var row = e.AddedItems.Count > 0 ? RadGridView.GetRowForItem(e.AddedItems[0]) : null;
            var bt = row?
                .Cells.LastOrDefault()
                .FindChildByType<DpiImage>();
            if (bt != null)
            {
                ChangeTemplate(bt);
            }
        }


        private void DeleteButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is DpiImage button)) return;
            // Swaps to the hover icon only while the button is not in delete mode. MouseLeave
            // restores SaveDesc under the same condition.
            if (button.IconName != "Delete")
            {
                button.IconName = "SaveDesc_Hover";
            }
        }

        private void DeleteButton_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (!(sender is DpiImage button)) return;
            if (button.IconName != "Delete")
            {
                button.IconName = "SaveDesc";
            }
        }

        #endregion

        #region РАБОТА С НАСТРОЙКАМИ

        private void RestoreUiSettings()
        {
            try
            {
                // Failures are logged and swallowed, so a bad stored width list does not stop the
                // page from loading.
                RadGridView?.RestoreColumnWidths(Properties.Settings.Default.EffortReportingReportGridColumnWidth);
            }
            catch (Exception e)
            {
                FileLogger.Log($"Ошибка при загрузке пользовательских настроек отчетности МУТа: {e}");
            }
        }

        private void SaveUiSettings()
        {
            try
            {
                // Widths are stored in star units. If RadGridView is null, the setting becomes
                // null. Save persists the settings on every call.
                Properties.Settings.Default.EffortReportingReportGridColumnWidth = RadGridView?.GetColumnWidth(GridViewLengthUnitType.Star);
                Properties.Settings.Default.Save();
            }
            catch (Exception e)
            {
                FileLogger.Log($"Ошибка при сохранении пользовательских настроек отчетности МУТа: {e}");
            }
        }

        #region View_EventHandlers

        private void ReportingView_OnLoaded(object sender, RoutedEventArgs e)
        {
            RestoreUiSettings();
        }

        private void ReportingView_OnUnloaded(object sender, RoutedEventArgs e)
        {
            SaveUiSettings();
        }

        #endregion

        #endregion

        private void RadGridView_OnCellValidating(object sender, GridViewCellValidatingEventArgs e)
        {
            var propertyName = e.Cell.Column.UniqueName;
            // The editing element may be the record itself or a control whose DataContext is the
            // record. Anything else leaves the cell without a message.
            var newValue = e.EditingElement as ReportingRecord
                           ?? (e.EditingElement as FrameworkElement)?.DataContext as ReportingRecord;
            if (newValue == null)
                return;
            // The column's UniqueName indexes the record to get its error text for that property.
            // IsValid is forced to true, so the message is attached but the edit is never rejected
            // here.
            e.ErrorMessage = newValue[propertyName];
            e.IsValid = true;
        }

        private async void DatePicker_OnDropDownClosed(object sender, RoutedEventArgs e)
        {
            // Every close of the drop-down reloads the records, even when the date did not change.
            await ViewModel.InitReportingRecordsAsync(true);
        }

        private async void RadGridView_OnUnloaded(object sender, RoutedEventArgs e)
        { 
            // Asks the view model to delete the records it treats as not valid from the database.
            // As an async void handler, an exception here goes to the dispatcher instead of back
            // to the caller.
            await _shownViewModel.DeleteFromDbNotValidRecords();
        }

        private void RadGridView_OnFocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        #region IProgressBar

        /// <summary>
        /// Отобразить ProgressBar
        /// </summary>
        public void ShowProgressBar(string caption = null)
        {
            // The progress service may be absent; then nothing is shown.
            PageNavigationManager.Services.GetService<Interfaces.IGlobalProgressBarService>()?.Start(caption);
        }

        /// <summary>
        /// Свернуть ProgressBar
        /// </summary>
        public void HideProgressBar()
        {
            // Resolves the service anew on each call through PageNavigationManager, so Start and
            // Stop reach whichever manager is active at that moment.
            PageNavigationManager.Services.GetService<Interfaces.IGlobalProgressBarService>()?.Stop();
        }

        /// <summary>
        /// The launcher's manager, or, in the progress-reporter tab (033), where only the
        /// task-execution manager exists, that one.
        /// </summary>
        private static NavigationManager PageNavigationManager => NavigationManager.InstanceDisposed
            ? NavigationManager.TaskExecutionInstance
            : NavigationManager.Instance;

        #endregion

        private void ReportingView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The cast in ViewModel throws if DataContext is set to another type. A null
            // DataContext skips this block and leaves _shownViewModel on the last model.
            if (ViewModel != null)
            {
                _shownViewModel = ViewModel;
                // Registers this page as the model's progress bar, so the model can reach
                // ShowProgressBar and HideProgressBar through it.
                ViewModel.ProgressBar = this;
            }
        }
    }
}
