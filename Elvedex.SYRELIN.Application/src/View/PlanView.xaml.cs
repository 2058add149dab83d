/*
 * Code-behind for a WPF plan page that shows a plan as a table-plus-timeline Gantt control
 * (gantt), a second resource-load chart (fxgantt) and two chat tabs. When the DataContext becomes
 * a PlanViewModel, the page registers itself with the view model as Gantt synchronizer, scroll
 * setter, progress bar and schedule manager. When the gantt receives its model, the page hooks
 * every activity's events and subscribes to many view-model events that ask it to open dialogs,
 * insert, move or delete rows, and add, rename, retype or remove custom-field columns. Ribbon,
 * column, chat panel and resource-load layout is read from PlanSettings.Default on load and
 * written back on several save triggers. Dispose unhooks everything, disposes the resource chart
 * and the view model, and clears DataContext last.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Extensions.DependencyInjection;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.View;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Layouts;
using Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels;
using Elvedex.SYRELIN.Application.ViewModel.WorkTools;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Controls.Controls;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.Data.Properties;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.GanttControl.Behaviors;
using Elvedex.SYRELIN.GanttControl.Extensions;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Tools;
using Elvedex.SYRELIN.UndoRedoManager;
using Elvedex.SYRELIN.WpfTools.Bindings;
using Elvedex.SYRELIN.WpfTools.Commands;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.GanttView.Scrolling;
using ColumnDefinition = Telerik.Windows.Controls.GanttView.ColumnDefinition;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.View {
  /// <summary>
  /// Логика взаимодействия для PlanView.xaml
  /// </summary>
  public partial class PlanView : PageFunction<PlanViewModel>, ISyrelinPage, IGanttsSynchronizer, IGanttScrollViewSetter, IProgressBar, IGanttScheduleSetter, IClosablePage, IDisposable {
    /// <summary>
    /// Column types that PageLoaded hides before it applies saved settings. Membership is tested
    /// per column through its attached plan column type, so adding a type here hides every column
    /// of that type when the page first loads.
    /// </summary>
    private static readonly HashSet<PlanColumnType> CollapsedByDefaultColumnTypes = new HashSet<PlanColumnType> {
      PlanColumnType.BaseExecCost,
      PlanColumnType.BaseExecCostUnit,
      PlanColumnType.BaseCost,
      PlanColumnType.BaseCostUnit,
      PlanColumnType.CostUnit,
      PlanColumnType.CalendarDurationUnit,
      PlanColumnType.ResourceCodes,
      PlanColumnType.Outline,
      PlanColumnType.BasePlanNumber,
      PlanColumnType.PlanNumber,
      PlanColumnType.Priority
    };
    private MelleRa.Windows.Controls.Gantt.SpecialLineInfo _deadLine;
    /// <summary>
    /// Created on the first SetWindowTitle call and kept so that ResetWindowTitle can put the host
    /// window's title back to its started state before a new suffix is added or the page is
    /// disposed.
    /// </summary>
    private Tools.WindowTitleChanger _windowTitleChanger;
    private Popup _popupFilter;
    /// <summary>
    /// Remembered pixel height of the resource-load row. Zero means no height is remembered, and
    /// OnSetMainTableForShowingResourcesLoad then gives the row a star size instead of a fixed one.
    /// </summary>
    private double _topRowHeight;
    /// <summary>
    /// Chat panel width taken from settings. SaveUiSettings writes it back when the panel is hidden
    /// or the plan is a template, because ChatPanel then has Auto width and its ActualWidth is not
    /// the width the user chose.
    /// </summary>
    private double _chatPanelWidth;
    private bool _customColumnsWereGenerated;
    /// <summary>
    /// Open undo transaction that groups the undo entries of one activity start-time change.
    /// OnBeforeActivityStartTimeChanging opens it and OnActivityStartTimeChanged disposes it and
    /// sets it back to null.
    /// </summary>
    private UndoTransaction _activityStartTimeTransaction;
    /// <summary>
    /// Open undo transaction for a duration change. It is opened only when no start-time
    /// transaction is already open, so a drag that changes both start and duration ends up in one
    /// undo step.
    /// </summary>
    private UndoTransaction _activityDurationTransaction;
    /// <summary>
    /// Chat tab whose control was last set up by Selector_OnSelectionChanged. It keeps SetupUi from
    /// running again when the same tab is reported as selected more than once.
    /// </summary>
    private TabItem _lastSelectedItem;
    
    /// <summary>
    /// Starts with the notification settings button and the plan chat tab collapsed and the work
    /// chat tab selected. ChatSettings selects the plan chat tab later, once a view model has
    /// arrived.
    /// </summary>
    public PlanView() {
      InitializeComponent();
      Helper.InitCustomTimeScaleHeaders(PlanGanttControl.fxGantt);
      NotificationSettingsGrid.Visibility = Visibility.Collapsed;
      PlanChatTabItem.Visibility = Visibility.Collapsed;
      WorkChatTabItem.IsSelected = true;
    }

    /// <summary>
    /// Runs on every DataContext change, including the change to null made at the end of Dispose,
    /// which the null check turns into a no-op. The page registers its interfaces with the view
    /// model before it hands over the Gantt controls, the shortcuts and the chat settings. Each
    /// non-null change adds one more Space key binding.
    /// </summary>
    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (ViewModel == null) return;
      ViewModel.GanttsSynchronizer = this;
      ViewModel.GannGanttScrollViewSetter = this;
      ViewModel.ProgressBar = this;
      ViewModel.GanttScheduleManager = this;
      SetProjectGanttModelConnection();
      InitializeShortCuts();
      ChatSettings();
    }

    /// <summary>
    /// Activity observation and view-model subscriptions wait until the gantt actually has a model.
    /// SetViewModelEvents first removes any earlier subscriptions, so repeated DataContext changes
    /// on the gantt do not stack the view-model handlers.
    /// </summary>
    private void Gantt_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (gantt?.GanttModel == null) return;
      ActivitesObserve();
      SetViewModelEvents();
    }

    /// <summary>
    /// Selects the plan chat tab and points the notification settings button at the plan chat view
    /// model. Selector_OnSelectionChanged later replaces this with a binding each time the chat tab
    /// changes.
    /// </summary>
    private void ChatSettings()
    {
      PlanChatTabItem.IsSelected = true;
      NotificationSettingsButton.DataContext = ViewModel.PlanChat;
    }

    /// <summary>
    /// Sets the strong and accent colours of the static Windows8 theme palette from hex strings.
    /// The palette is static, so the change applies to every control that uses this theme in the
    /// process. Each colour is applied only when the conversion actually yields a Color.
    /// </summary>
    public void InitializeTelerikSettings()
    {
      {
        object color = ColorConverter.ConvertFromString("#0072C6");
        if (color is Color) {
          Color strongColor = (Color)color;
          Telerik.Windows.Controls.Windows8Palette.Palette.StrongColor = strongColor;
        }
      }

      {
        object color = ColorConverter.ConvertFromString("#C9CACA");
        if (color is Color) {
          Color accentColor = (Color)color;
          Telerik.Windows.Controls.Windows8Palette.Palette.AccentColor = accentColor;
        }
      }
    }
    
    /// <summary>
    /// One-time page setup. Default-hidden columns are hidden before the saved settings are read.
    /// RestoreUiSettings(true) skips the gantt column widths at this point. The special lines, the
    /// title and the start-time sync follow after that.
    /// </summary>
    private void PageLoaded(object sender, RoutedEventArgs e) {
      InitializeTelerikSettings();
      HideCollapsedByDefaultColumns();
      SaveDefaultUiSettings();
      RestoreUiSettings(true);
      AddSpecialLines(gantt);
      AddSpecialLines(fxgantt);
      SetWindowTitle();
      gantt.SynchronizeStartTimes();
      // The plugin-unload handlers added here are removed again in Dispose. Without a view model
      // or a database service, the page never saves its settings on plugin unload.
      var dbService = ViewModel?.Services.GetService<IDataBaseService>();
      if (dbService != null) {
        dbService.PluginUnload += OnPluginUnload;
        dbService.PluginUnload += ViewModel.OnPluginUnLoaded;
      }

      // Clears the undo history, so the changes made while the page was loading cannot be undone
      // by the user.
      UndoRedoManager.UndoRedoManager.Instance().Clear();
      // The handler removes itself, so navigating back to the page and raising Loaded again does
      // not repeat this setup, the subscriptions or the undo clear.
      Loaded -= PageLoaded;
      HideProgressBar();
      PlanChatControl.SetupUi(false);
      WorkChatControl.SetupUi(false);
    }

    /// <summary>
    /// Hands the two Gantt controls to the view model so that its commands can work on them
    /// directly. OnGanttLoaded sets the same property again if it is still null when the gantt
    /// loads.
    /// </summary>
    private void SetProjectGanttModelConnection() {
      ViewModel.GC = gantt;
      ViewModel.PlanGanttControl = PlanGanttControl;
    }

    /// <summary>
    /// Space runs the view model's select-task-on-chart command with no modifier keys. The binding
    /// is added to the page's InputBindings, so it works wherever the page has keyboard focus.
    /// </summary>
    private void InitializeShortCuts() {
      InputBindings.Add(new KeyBinding(ViewModel.SelectTaskOnChartCommand.Command, Key.Space,
                                       ModifierKeys.None));
    }

    /// <summary>
    /// Uses the global default plan schedule when the plan calendar is flagged as default, and
    /// otherwise the calendar's own schedule. Both Gantt charts then get the same schedule through
    /// SetGanttSchedule.
    /// </summary>
    private void UpdateProjectGanttSchedule() {
      var schedule = ViewModel.PlanInfo.Calendar.IsDefaultShedule
                       ? Elvedex.SYRELIN.Data.Settings.GlobalSettings.DefaultPlanShedule.Schedule
                       : ViewModel.PlanInfo.Calendar.Schedule;
      SetGanttSchedule(schedule);
    }

    /// <summary>
    /// Puts the same work-time schedule on the main chart's model and on the resource-load chart,
    /// so both charts use the same working time.
    /// </summary>
    public void SetGanttSchedule(MelleRa.GanttControls.HierarchicalModel.WorkTimeSchedule schedule) {
      gantt.GanttModel.WorkTimeSchedule = schedule;
      fxgantt.WorkTimeSchedule = schedule;
    }

    /// <summary>
    /// Runs for each dependency line as it loads. A link that starts inside a subplan and ends at
    /// an activity outside it is removed at once, so such links never stay on the chart.
    /// </summary>
    private void OnGanttDependencyLineLoaded(object sender, RoutedEventArgs e) {
      var ganttDependencyView = (sender as GanttDependencyLine)?.DependencyView as GanttDependencyView;
      var dependency = ganttDependencyView?.Dependency;
      if (dependency != null && dependency.FromActivity.IsSubplanChild() && !dependency.ToActivity.IsSubplanChild()) {
        DeleteDependency(ganttDependencyView);
      }
    }

    /// <summary>
    /// Finds both ends of the link among the view model's tasks by TaskID. If either one is
    /// missing, nothing changes. Otherwise the predecessor is removed from the target task and the
    /// target is notified, so that its scheduling can be recalculated.
    /// </summary>
    private void DeleteDependency(IGanttControlDependencyView dependency) {
      if (dependency == null) {
        throw new ArgumentNullException("dependency");
      }

      var fromTask = ViewModel.TaskItems.FirstOrDefault(task => task.TaskID == dependency.Dependency.FromActivity.ID);
      var toTask = ViewModel.TaskItems.FirstOrDefault(task => task.TaskID == dependency.Dependency.ToActivity.ID);
      if (fromTask != null && toTask != null) {
        toTask.Predecessors.Remove(fromTask.TaskID);
        // DateTime.MinValue marks a task with no preferred start. Only a task that has one gets
        // its start reset to it, because the removed link may have been what pushed the task
        // later.
        if (toTask.PreferredStartTime != DateTime.MinValue) {
          toTask.StartTime = toTask.PreferredStartTime;
        }

        toTask.OnPredecessorChanged();
      }
    }

    /// <summary>
    /// Distinct removes repeated entries from the selection. The activity with the highest
    /// SortOrder, the one lowest in the table, is returned. For example, with selected sort orders
    /// 3, 7 and 5 it returns the activity with 7. It returns null when nothing is selected.
    /// </summary>
    private IPlanActivity GetLastSelectedActivity() {
      if (gantt.SelectedActivities != null && gantt.SelectedActivities.Any()) {
        return gantt.SelectedActivities.Distinct().OrderBy(act => act.SortOrder).Last();
      }
      return null;
    }

    /// <summary>
    /// True for the root of a subplan and for any task inside one. OnViewModelOnAddTaskEvent uses
    /// this to avoid inserting new tasks next to subplan content.
    /// </summary>
    private bool IsActivityIsPartOfSubplan(IPlanActivity activity) {
      var work = activity.GetDataSource();
      return (work.IsSubPlanRoot || work.IsSubplanChild);
    }

    /// <summary>
    /// TryUnsubscribe runs first, so this method can run on every gantt model change without adding
    /// duplicate handlers. The layouts dialog view model is created again on each call with a
    /// callback that reapplies the settings after a layout is chosen.
    /// </summary>
    private void SetViewModelEvents() {
      TryUnsubscribe();
      ViewModel.RebindEvent += OnRebindEvent;
      ViewModel.EditTaskEvent += OnEditTaskEvent;
      ViewModel.PlanReportEvent += OnReportEvent;
      ViewModel.ShowSaveFileDialog += OnShowSaveFileDialog;
      ViewModel.ShowDialog += OnShowDialog;
      ViewModel.SetMainTableForHidingResourceLoad += OnSetMainTableForHidingResourcesLoad;
      ViewModel.SetMainTableForShowingResourceLoad += OnSetMainTableForShowingResourcesLoad;
      ViewModel.AddTaskEvent += OnViewModelOnAddTaskEvent;
      ViewModel.AddSummaryTaskEvent += RaiseAddSummaryTask;
      ViewModel.AddSummaryPlanningTaskEvent += OnAddSummaryPlanningTaskEvent;
      ViewModel.AddToSummaryPlanningTaskEvent += OnAddToSummaryPlanningTaskEvent;
      ViewModel.InsertTaskEvent += OnInsertTaskEvent;
      ViewModel.InsertAsChildEvent += OnInsertAsChildEvent;
      ViewModel.SelectPlan += OnSelectPlan;
      ViewModel.DeleteTaskEvent += OnDeleteTaskEvent;
      ViewModel.MoveUpEvent += OnMoveUpEvent;
      ViewModel.MoveDownEvent += OnMoveDownEvent;
      ViewModel.RefreshProjectEvent += OnRefreshProjectEvent;
      ViewModel.ShowActiveUserEvent += OnShowActiveUserEvent;
      ViewModel.SettingPlan += OnSettingPlan;
      ViewModel.PlanSettingsChanged += OnPlanSettingsChanged;
      ViewModel.PlanInfo.PlanStateChanged += OnPlanStateChanged;
      ViewModel.PlanInfo.PropertyChanged += OnPlanInfoOnPropertyChanged;
      ViewModel.GenerateCustomFieldEvent += OnGenerateCustomFieldEvent;
      ViewModel.RenameCustomFieldEvent += OnRenameCustomFieldEvent;
      ViewModel.RemoveCustomFieldEvent += OnRemoveCustomFieldEvent;
      ViewModel.RetypeCustomFieldEvent += OnRetypeCustomFieldEvent;
      ViewModel.NeedUpdateTableColumnsEvent += OnNeedUpdateTableColumnsEvent;
      // The callback restores non-loading settings, so gantt column widths are applied too. It
      // then restores plan-specific settings and awaits both toggle update tasks before it hides
      // the progress bar, so the bar stays visible until those updates finish.
      ViewModel.LayoutsDialogViewModel = new LayoutsDialogViewModel(ViewModel.Services.GetService<ILayoutService>(), LayoutType.Plan, async () => {
        ShowProgressBar(LocalizationResources.ApplyingLayout);
        RestoreUiSettings(false);
        ViewModel.RestorePlanSpecificSettings();
        await ViewModel.ShowAllResourcesLoads.UpdateValueTask;
        await ViewModel.ShowProjectTask.UpdateValueTask;
        HideProgressBar();
      });
      ViewModel.ShowLayoutsDialog += OnShowLayoutsDialog;
      ViewModel.SaveUISettings += OnSaveUiSettings;
      ViewModel.RememberResourceLoadFiltering += OnRememberResourceLoadFiltering;
      ViewModel.RecoverResourceLoadFiltering += OnRecoverResourceLoadFiltering;
      ViewModel.OpenPlanChatEvent += OnOpenPlanChatEvent;
      ViewModel.OpenWorkChatEvent += OnOpenWorkChatEvent;
      ViewModel.DisposeEvent += OnDisposeEvent;
    }

    /// <summary>
    /// Mirror of SetViewModelEvents. Removing a handler that was never added does nothing in C#, so
    /// this is valid before the first subscription. It returns early when DataContext is no longer
    /// a view model.
    /// </summary>
    private void TryUnsubscribe() {
      if (ViewModel == null) return; 
      ViewModel.RebindEvent -= OnRebindEvent;
      ViewModel.EditTaskEvent -= OnEditTaskEvent;
      ViewModel.PlanReportEvent -= OnReportEvent;
      ViewModel.ShowSaveFileDialog -= OnShowSaveFileDialog;
      ViewModel.ShowDialog -= OnShowDialog;
      ViewModel.SetMainTableForHidingResourceLoad -= OnSetMainTableForHidingResourcesLoad;
      ViewModel.SetMainTableForShowingResourceLoad -= OnSetMainTableForShowingResourcesLoad;
      ViewModel.AddTaskEvent -= OnViewModelOnAddTaskEvent;
      ViewModel.AddSummaryTaskEvent -= RaiseAddSummaryTask;
      ViewModel.AddSummaryPlanningTaskEvent -= OnAddSummaryPlanningTaskEvent;
      ViewModel.AddToSummaryPlanningTaskEvent -= OnAddToSummaryPlanningTaskEvent;
      ViewModel.InsertTaskEvent -= OnInsertTaskEvent;
      ViewModel.InsertAsChildEvent -= OnInsertAsChildEvent;
      ViewModel.SelectPlan -= OnSelectPlan;
      ViewModel.DeleteTaskEvent -= OnDeleteTaskEvent;
      ViewModel.MoveUpEvent -= OnMoveUpEvent;
      ViewModel.MoveDownEvent -= OnMoveDownEvent;
      ViewModel.RefreshProjectEvent -= OnRefreshProjectEvent;
      ViewModel.ShowActiveUserEvent -= OnShowActiveUserEvent;
      ViewModel.SettingPlan -= OnSettingPlan;
      ViewModel.PlanSettingsChanged -= OnPlanSettingsChanged;
      ViewModel.PlanInfo.PlanStateChanged -= OnPlanStateChanged;
      ViewModel.PlanInfo.PropertyChanged -= OnPlanInfoOnPropertyChanged;
      ViewModel.GenerateCustomFieldEvent -= OnGenerateCustomFieldEvent;
      ViewModel.RenameCustomFieldEvent -= OnRenameCustomFieldEvent;
      ViewModel.RemoveCustomFieldEvent -= OnRemoveCustomFieldEvent;
      ViewModel.RetypeCustomFieldEvent -= OnRetypeCustomFieldEvent;
      ViewModel.ShowLayoutsDialog -= OnShowLayoutsDialog;
      ViewModel.SaveUISettings -= OnSaveUiSettings;
      ViewModel.RememberResourceLoadFiltering -= OnRememberResourceLoadFiltering;
      ViewModel.RecoverResourceLoadFiltering -= OnRecoverResourceLoadFiltering;
      ViewModel.OpenPlanChatEvent -= OnOpenPlanChatEvent;
      ViewModel.OpenWorkChatEvent -= OnOpenWorkChatEvent;
      ViewModel.DisposeEvent -= OnDisposeEvent;
      ViewModel.NeedUpdateTableColumnsEvent -= OnNeedUpdateTableColumnsEvent;
    }

    /// <summary>
    /// A dispose requested by the view model passes false for saveCommands, the same value as the
    /// public Dispose.
    /// </summary>
    private void OnDisposeEvent(object sender, EventArgs args) {
      Dispose(false);
    }

    private void OnOpenWorkChatEvent(object sender, EventArgs args) {
      WorkChatTabItem.IsSelected = true;
    }

    private void OnOpenPlanChatEvent(object sender, EventArgs args) {
      PlanChatTabItem.IsSelected = true;
    }

    private void OnRecoverResourceLoadFiltering(object sender, EventArgs args) {
      RestoreFromSettingsResourceLoadFilters();
    }

    private void OnRememberResourceLoadFiltering(object sender, EventArgs args) {
      AddToSettingsResourceLoadFilters();
    }

    /// <summary>
    /// Saves both the general UI settings and the plan-specific settings held by the view model.
    /// </summary>
    private void OnSaveUiSettings(object sender, EventArgs args) {
      SaveUiSettings();
      ViewModel.SavePlanSpecificSettings();
    }

    /// <summary>
    /// Settings are saved first, so the layouts dialog sees the current layout. The horizontal
    /// position of the columns scroll is read before saving and is applied to the timeline area
    /// before the dialog opens.
    /// </summary>
    private void OnShowLayoutsDialog(object sender, EventArgs args) {
      var oldscroll = gantt.GanttView.GanttColumnsScroll().Value;
      SaveUiSettings();
      ViewModel.SavePlanSpecificSettings();
      var layoutsDialog = new LayoutsDialog {
        DataContext = ViewModel.LayoutsDialogViewModel
      };
      gantt.ScrollingService.ScrollHorizontalTo(oldscroll, GanttScrollArea.TimeLineArea);
      Helper.LaunchDialog(layoutsDialog);
    }

    /// <summary>
    /// A type change rebuilds the column with the templates for the new type. Every visible column
    /// is then refreshed.
    /// </summary>
    private void OnRetypeCustomFieldEvent(object sender, ReturnEventArgs<PlanCustomFieldViewModel> args) {
      RetypeCustomColumn(args.Result);
      UpdateGanttColumnsUi();
    }

    /// <summary>
    /// The column is looked up by the field's Guid. The call does nothing when no column has that
    /// Guid.
    /// </summary>
    private void OnRemoveCustomFieldEvent(object sender, ReturnEventArgs<PlanCustomFieldViewModel> args) {
      RemoveCustomColumn(args.Result);
    }

    private void OnNeedUpdateTableColumnsEvent(object sender, EventArgs args) {
      UpdateGanttColumnsUi();
    }

    private void OnRenameCustomFieldEvent(object sender, ReturnEventArgs<PlanCustomFieldViewModel> args) {
      RenameCustomColumn(args.Result);
      UpdateGanttColumnsUi();
    }

    private void OnGenerateCustomFieldEvent(object sender, ReturnEventArgs<PlanCustomFieldViewModel> args) {
      GenerateCustomColumn(args.Result);
    }

    /// <summary>
    /// For every column with a positive width, awaits two updates in turn, the first with false and
    /// the second with the default argument. Hidden columns with zero width are skipped. The chart
    /// is rendered once, after every column has been updated.
    /// </summary>
    private async void UpdateGanttColumnsUi() {
      foreach (ColumnDefinitionBase column in gantt.Columns) {
        if (column.Width.Value > 0) {
          await gantt.UpdateTableColumnAsync(column as ColumnDefinition, false);
          await gantt.UpdateTableColumnAsync(column as ColumnDefinition);
        }
      }

      gantt.RenderUiElement();
    }

    /// <summary>
    /// Only a change of PlanName touches the title. The title is reset to its started state first,
    /// so the new name replaces the old suffix instead of being appended to it.
    /// </summary>
    private void OnPlanInfoOnPropertyChanged(object sender, PropertyChangedEventArgs args) {
      if (args.PropertyName == "PlanName") {
        ResetWindowTitle();
        SetWindowTitle();
      }
    }

    /// <summary>
    /// Copies the plan's editability onto every activity and its work item. Activities whose work
    /// is read-only because of a subplan are skipped, so a plan that becomes editable again does
    /// not unlock them. The list is copied first because it is iterated while properties change.
    /// </summary>
    private void OnPlanStateChanged(object sender, EventArgs args) {
      if (gantt.GanttModel.AllActivities == null) return;
      var isReadOnly = !ViewModel.IsEditableBase;
      foreach (var item in gantt.GanttModel.AllActivities.ToList()) {

        var work = item.GetDataSource();
        if (work.IsReadOnlyFromSubplan)
          continue;
        item.IsReadOnly = isReadOnly;
        work.IsReadOnly = isReadOnly;
      }
    }

    /// <summary>
    /// The project end date may have changed, so both special-line sets are rebuilt.
    /// </summary>
    private void OnPlanSettingsChanged(object sender, EventArgs args) {
      AddSpecialLines(gantt);
      AddSpecialLines(fxgantt);
    }

    /// <summary>
    /// Cancelling the dialog sets args.Data to null, which is how the raising code learns that
    /// nothing was confirmed. On confirmation, only the schedule is copied back from the dialog
    /// model. The dialog opens read-only when the plan is not editable, and it is disposed when the
    /// block ends.
    /// </summary>
    private void OnSettingPlan(object s, EventArg<PlanMainData> args) {
      using (var dialog = new PlanSettingsDialog(args.Data, ViewModel.PlanInfo, !ViewModel.IsEditable)) {
        var res = Helper.LaunchDialog(dialog);
        if (res != true) {
          args.Data = null;
          return;
        }
        args.Data.PlanSchedule = dialog.Model.PlanScheduleViewModel.GetSchedule();
      }
    }

    private void OnShowActiveUserEvent(object s, EventArg<ActiveUsersViewModel> e) {
      var dialog = new ActiveUsersDialog {
        DataContext = e.Data
      };
      Helper.LaunchDialog(dialog);
    }
    /// <summary>
    /// Re-hooks the activities and syncs the chart start times after the project data has been
    /// reloaded.
    /// </summary>
    private void OnRefreshProjectEvent(object s, EventArgs e) {
      ActivitesObserve();
      gantt?.SynchronizeStartTimes();
    }

    /// <summary>
    /// Moves the selected row one place down among its siblings. When the selection is not an
    /// IPlanActivity, movedItem is null and MoveDownItem returns at once.
    /// </summary>
    private void OnMoveDownEvent(object s, EventArgs e) {
      var movedItem = gantt.SelectedItem as IPlanActivity;
      MoveDownItem(movedItem);
    }

    private void OnMoveUpEvent(object s, EventArgs e) {
      var movedItem = gantt.SelectedItem as IPlanActivity;
      MoveUpItem(movedItem);
    }

    /// <summary>
    /// Parents are collected before the deletion, because deleting detaches the items. Without
    /// WorksForDeleting, the distinct selected activities are deleted. Otherwise the activities
    /// whose work is in that list are deleted.
    /// </summary>
    private void OnDeleteTaskEvent(object s, DeleteWorksEventArgs e) {
      //сохраняем все родительские задачи удаляемых и помещаем в список. После удаления пересчитываем их
      var delItems =
        e.WorksForDeleting == null ? gantt.SelectedActivities.Distinct().ToList() : gantt.GanttModel.AllActivities.Where(a => e.WorksForDeleting.Contains(a.GetDataSource())).ToList();
      var pItems = delItems.Select(delItem => delItem.Parent).ToList();
      gantt.OnDeleteItem(delItems);
      // A parent that no longer has children, and still has assignments, is cut down to its first
      // assignment. For example, A, B and C become A. Top-level items have a null parent and are
      // skipped by the type check. A parent that appears twice is trimmed twice with the same
      // result.
      foreach (var parent in pItems) {
        var planSummaryTask = parent as DataBoundPlanActivity;
        if (planSummaryTask != null && !parent.GetDataSource().IsParent && parent.Assignments != null &&
          parent.Assignments.Count > 0) {
          var firstAssignment = parent.Assignments[0];
          parent.Assignments.Clear();
          parent.Assignments.Add(firstAssignment);
        }
      }
    }

    /// <summary>
    /// Sets e.Data to null when the dialog is not confirmed, so the raiser can tell a cancel from a
    /// choice.
    /// </summary>
    private void OnSelectPlan(object s, EventArg<PlanSelectionViewModel> e) {
      var dialog = new PlanSelectionDialog(e.Data);
      var res = Helper.LaunchDialog(dialog);
      if (res != true || e.Data == null) {
        e.Data = null;
      }
    }

    /// <summary>
    /// The parent is ParentWork when one is supplied, and otherwise the selected activity's work.
    /// The new child starts at the parent's start. After the insert, the parent's time constraints
    /// are recalculated and the parent is expanded, so the new row is visible.
    /// </summary>
    private void OnInsertAsChildEvent(object s, ReturnEventArgs<InsertChildWorkEventArg> e) {
      gantt.Focus();
      InitWork(e.Result.InsertedWork);
      WorkViewModel work = gantt.SelectedActivity.GetDataSource();
      if (e.Result.ParentWork != null) {
        work = e.Result.ParentWork;
      }
      if (work?.PlanActivity == null)
        return;
      // When resource loads are shown and the parent has assignments, the resource-load summary
      // tasks are updated before the insert.
      if (work.PlanActivity.Assignments.Count != 0 && ViewModel.ShowAllResourcesLoads.Value) {
        ViewModel.ResourceModel?.UpdateResourceLoadSummaryTasks(work);
      }
      e.Result.InsertedWork.StartTime = work.PlanActivity.Start;
      e.Result.InsertedWork.PreferredStartTime = work.PlanActivity.Start;
      var resultActivity =
        gantt.InsertNewItemInParent(e.Result.InsertedWork, work.PlanActivity);
      work.PlanActivity.RecalcTimeConstraints(false);
      work.PlanActivity.IsExpanded = true;
    }

    /// <summary>
    /// With nothing selected, the item goes to the default position. Otherwise it becomes the first
    /// child, at index 0, of the selected activity, or of the project activity when that is
    /// selected.
    /// </summary>
    private void OnInsertTaskEvent(object s, ReturnEventArgs<WorkViewModel> e) {
      gantt.Focus();
      InitWork(e.Result);
      IPlanActivity resultActivity;
      if (gantt.SelectedActivity == null) {
        resultActivity =
          gantt.InsertNewItemInParent(e.Result);
      } else if (gantt.SelectedActivity.IsProjectActivity) {
        resultActivity = gantt.InsertNewItemInParent(e.Result, gantt.GanttModel.ProjectActivity, 0);
      } else {
        resultActivity = gantt.InsertNewItemInParent(e.Result, gantt.SelectedActivity, 0);
      }
    }

    /// <summary>
    /// The new work goes under the first planning summary task that is not read-only. When no such
    /// task exists, the work is silently not inserted.
    /// </summary>
    private void OnAddToSummaryPlanningTaskEvent(object s, ReturnEventArgs<WorkViewModel> e) {
      gantt.Focus();
      InitWork(e.Result);
      var view =
        gantt.GanttModel.AllActivities.FirstOrDefault(
          aw => aw.GetDataSource().IsPlanningSummaryTask && !aw.GetDataSource().IsReadOnly);
      if (view == null) {
        return;
      }
      var activity =
        gantt.InsertNewItemInParent(e.Result, view);
      SelectAddedActivity(activity);
    }

    /// <summary>
    /// Inserts the work as the first child of the project activity and then selects it.
    /// </summary>
    private void OnAddSummaryPlanningTaskEvent(object s, ReturnEventArgs<WorkViewModel> e) {
      gantt.Focus();
      InitWork(e.Result);
      var activity = gantt.InsertNewItemInParent(e.Result, ViewModel.GanttModel.ProjectActivity, 0);
      // Rebuilds the assignment list as one new assignment for the first assignment's resource.
      // For example, assignments to R1 and R2 become a single new assignment to R1.
      if (activity.Assignments != null && activity.Assignments.Count != 0) {
        var resource = activity.Assignments[0].Resource;
        activity.Assignments.Clear();
        activity.Assignments.Add(new ResourceAssignment(resource));
      }

      SelectAddedActivity(activity);
    }

    /// <summary>
    /// Each dialog handler reports true only when the dialog returned true. A null result, such as
    /// a dialog closed without a choice, counts as false.
    /// </summary>
    private bool OnShowDialog(Window dialog) {
      var res = Helper.LaunchDialog(dialog);
      return res == true;
    }

    private bool OnShowSaveFileDialog(Microsoft.Win32.SaveFileDialog dialog) {
      var res = dialog.ShowDialog();
      return res == true;
    }

    private bool OnReportEvent(PlanReportDialog dialog) {
      var res = Helper.LaunchDialog(dialog);
      return res == true;
    }

    private bool OnEditTaskEvent(WorkEditViewModel work) {
      var dialog = new WorkDialog(work);
      var res = Helper.LaunchDialog(dialog);
      return res == true;
    }

    /// <summary>
    /// After the model is rebound, the activities are hooked again, the custom fields are
    /// refreshed, the gantt subscribes to its model again and the start times are synced.
    /// </summary>
    private void OnRebindEvent(object s, EventArgs e) {
      ActivitesObserve();
      ViewModel.UpdateCustomFields();
      gantt?.SubscribeToGanttModelEvents();
      gantt?.SynchronizeStartTimes();
    }

    /// <summary>
    /// Every insert path calls this before placing the work, so each new task gets a fresh ID from
    /// the gantt model. Lookups by TaskID, such as the one in DeleteDependency, depend on these IDs
    /// being unique.
    /// </summary>
    private void InitWork(WorkViewModel work) {
      int taskId = gantt.GanttModel.GetNewId();
      work.TaskID = taskId;
    }

    /// <summary>
    /// Placement rules: with no selection, or with a selection inside a subplan, the task is
    /// appended under the project activity. With the project activity selected, it becomes that
    /// activity's first child. Otherwise it goes directly after the last selected activity in the
    /// same parent.
    /// </summary>
    private void OnViewModelOnAddTaskEvent(object s, ReturnEventArgs<WorkViewModel> e) {
      gantt.Focus();
      InitWork(e.Result);
      IPlanActivity resultActivity;
      var selectedActivity = GetLastSelectedActivity();
      var isActivityIsPartOfSubplan = false;
      if (selectedActivity != null) {
        isActivityIsPartOfSubplan = IsActivityIsPartOfSubplan(selectedActivity);
      }
      if (selectedActivity == null || isActivityIsPartOfSubplan)
        resultActivity = gantt.InsertNewItemInParent(e.Result, ViewModel.GanttModel.ProjectActivity);
      else if (selectedActivity.GetDataSource().IsProjectActivity)
        resultActivity = gantt.InsertNewItemInParent(e.Result, ViewModel.GanttModel.ProjectActivity, 0);
      else
      {
        // Position just after the selected activity among its siblings. When the activity has no
        // parent, the project's children are searched instead. For example, a selection at index 2
        // gives index 3.
        var index = (selectedActivity.Parent?.ChildActivities.IndexOf(selectedActivity) ?? ViewModel.GanttModel.ProjectActivity.ChildActivities.IndexOf(selectedActivity)) +
         1;
        // The new task takes the parent's start, and the parent's constraints are recalculated
        // before the insert. After the insert, AdjustIndentTimes aligns the new activity with that
        // parent.
        if (selectedActivity.Parent != null) {
          e.Result.StartTime = selectedActivity.Parent.Start;
          e.Result.PreferredStartTime = selectedActivity.Parent.Start;
          selectedActivity.Parent.RecalcTimeConstraints(false);
        }
        resultActivity = gantt.InsertNewItemInParent(
          e.Result,
          selectedActivity.Parent, index);
        if (selectedActivity.Parent != null) {
          resultActivity.AdjustIndentTimes(selectedActivity.Parent);
        }
      }


      // As in OnAddSummaryPlanningTaskEvent, only a fresh assignment for the first resource is
      // kept.
      if (resultActivity.Assignments != null && resultActivity.Assignments.Count != 0) {
        var resource = resultActivity.Assignments[0].Resource;
        resultActivity.Assignments.Clear();
        resultActivity.Assignments.Add(new ResourceAssignment(resource));
      }
      SelectAddedActivity(resultActivity);
    }

    /// <summary>
    /// Saves the UI settings when the plugin unloads, while the controls that hold them still
    /// exist.
    /// </summary>
    private void OnPluginUnload() {
      SaveUiSettings();
    }

    /// <summary>
    /// The project summary row is expanded before the selection is set, so the new row is visible
    /// when it gets selected.
    /// </summary>
    private void SelectAddedActivity(IPlanActivity newActivity) {
      ExpandPlanSummaryTask();
      gantt.SelectedActivity = newActivity;
    }

    /// <summary>
    /// Works only when the project task row is shown. It expands the first activity whose work is
    /// the project activity, if that row is collapsed.
    /// </summary>
    private void ExpandPlanSummaryTask() {
      if (!ViewModel.ShowProjectTask.Value)
        return;
      var planSummaryTask = gantt.GanttModel.AllActivities.FirstOrDefault(view => view.GetDataSource().IsProjectActivity);
      if (planSummaryTask != null && !planSummaryTask.IsExpanded)
        planSummaryTask.IsExpanded = true;
    }

    /// <summary>
    /// Inserts the new summary directly after the selected activity in the same parent, then moves
    /// the selected activity under it with index -1, and selects the moved activity again. For
    /// example, a selection at index 4 puts the summary at 5, and the old row becomes its child.
    /// With no parent, the index is taken from the project's children.
    /// </summary>
    private void RaiseAddSummaryTask(object sender, ReturnEventArgs<WorkViewModel> e) {
      InitWork(e.Result);
      var selectedActivity = gantt.SelectedActivity;
      var activity = gantt.InsertNewItemInParent(e.Result, gantt.SelectedActivity?.Parent,
        gantt.SelectedActivity?.Parent?.ChildActivities?.IndexOf(gantt.SelectedActivity) + 1 ??
        gantt.GanttModel.ProjectActivity.ChildActivities.IndexOf(gantt.SelectedActivity) + 1);
      ViewModel.GanttModel.ReparentActivity(selectedActivity, activity, -1);
      gantt.SelectedActivity = selectedActivity;
    }

    /// <summary>
    /// The list is cleared first, so repeated calls, such as those after a settings change, replace
    /// the lines instead of adding duplicates.
    /// </summary>
    private void AddSpecialLines(GanttBase ganttBase) {
      ganttBase.SpecialLineInfos.Clear();
      AddTodayLine(ganttBase);
      AddProjectEndTimeLine(ganttBase);
    }
    private void AddSpecialLines(SyrelinGanttControl ganttBase) {
    }
    /// <summary>
    /// The date is taken when the line is added, so the line moves only when AddSpecialLines runs
    /// again.
    /// </summary>
    private void AddTodayLine(GanttBase ganttBase) {
      var todayLine = new SpecialLineInfo {
        LineDateTime = DateTime.Today,
        ToolTipText = LocalizationResources.Today,
        LineBrush = new SolidColorBrush(Colors.Green)
      };
      ganttBase.SpecialLineInfos.Add(todayLine);
    }

    /// <summary>
    /// No line is drawn when the plan has no base end time. The line is placed one day after
    /// BaseEndTime. If BaseEndTime is midnight of day D, the line sits at midnight of D+1, the
    /// right edge of day D. The tooltip wording is chosen by ResourceHelper.PlanToProject.
    /// </summary>
    private void AddProjectEndTimeLine(GanttBase ganttBase) {
      if (!ViewModel.PlanInfo.BaseEndTime.HasValue)
        return;
      var projectEndTime = new SpecialLineInfo {
        LineDateTime = ViewModel.PlanInfo.BaseEndTime.Value.AddDays(1),
        ToolTipText = ResourceHelper.PlanToProject(LocalizationResources.PlanCriticalTimeHeader,LocalizationResources.PlanCriticalTimeHeaderNetwork),
        LineBrush = new SolidColorBrush(Colors.Red)
      };
      ganttBase.SpecialLineInfos.Add(projectEndTime);
    }

    /// <summary>
    /// Свойства для контроля доступа к текущей плановой таблице
    /// </summary>
    /// <summary>
    /// Имеет ли права на чтение финансов
    /// </summary>
    public bool CanReadFinance => ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances;

    /// <summary>
    /// Имеет ли права на редактирование финансов
    /// </summary>
    public bool CanEditFinance => ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanEditFinances;

    /// <summary>
    /// Hides every column whose plan column type is in CollapsedByDefaultColumnTypes. Columns of
    /// other types keep their visibility.
    /// </summary>
    private void HideCollapsedByDefaultColumns() {
      foreach (var column in gantt.Columns) {
        var type = column.GetPlanColumnType();
        if (CollapsedByDefaultColumnTypes.Contains(type)) {
          column.SetVisibility(false);
        }
      }
    }

    private void SaveDefaultUiSettings() {
    }

    /// <summary>
    /// With isLoading true, as on first load, the gantt column widths and custom column widths are
    /// not restored. Only the layout callback passes false. The resource-load menu item always
    /// starts unchecked. Any exception is logged, and the remaining steps are skipped.
    /// </summary>
    private void RestoreUiSettings(bool isLoading) {
      try {
        MenuItemShowResourceLoad.IsChecked = false;
        CriticalPath.IsChecked = PlanSettings.Default.ShowCriticalPath;
        ExecutionTask.IsChecked = PlanSettings.Default.ShowTasksExecution;
        SummaryTask.IsChecked = PlanSettings.Default.ShowSummaryWork;
        ShowCompletedWork.IsChecked = PlanSettings.Default.ShowCompletedTasks;
        ShowPlanGantt.IsChecked = PlanSettings.Default.ShowPlanGanttChart;
        ribbon.IsMinimized = !PlanSettings.Default.ShowRibbon;
        ViewModel.ShowChat = PlanSettings.Default.ShowChatPanel;
        // A fixed pixel width is used only when the chat is shown and the plan is not a template.
        // Otherwise the panel is sized Auto. The stored width is still kept in _chatPanelWidth, so
        // that it survives the next save.
        if (PlanSettings.Default.ShowChatPanel && !ViewModel.IsTemplate) {
          ChatPanel.Width = new GridLength(PlanSettings.Default.ChatPanelWidth, GridUnitType.Pixel);
          _chatPanelWidth = PlanSettings.Default.ChatPanelWidth;
        } else {
          ChatPanel.Width = GridLength.Auto;
          _chatPanelWidth = PlanSettings.Default.ChatPanelWidth;
        }
        WorkChatTabItem.IsSelected = true;
        var ratio = PlanSettings.Default.GanttTableRatio;
        gantt.SetResizerPosition(ratio);
        if (!isLoading) {
          gantt.RestoreTableSettings(PlanSettings.Default.GanttColumnsWidth, isLoading);
          gantt.RestoreCustomFieldTableSettings(ViewModel.PlanInfo.Model.SaveId, PlanSettings.Default.GanttCustomColumnsWidth, isLoading);
        }
        // Resource-load table settings are applied when the resource chart creates its table. They
        // have their own try/catch, so a failure there is logged on its own.
        fxgantt.FlexyTableCreated += (sender, args) => {
          try {
          fxgantt.FlexyTable.RestoreTableSettings(PlanSettings.Default.ResourceLoadColumnsWidth,
                                                         PlanSettings.Default.ResourceLoadColumnsOrder,
                                                         PlanSettings.Default.ResourceLoadColumnsVisibility);
          }
          catch(Exception e) {
            FileLogger.Log("Ошибка при загрузке пользовательских настроек загрузки ресурсов: " + e);
          }
        };
        // The remembered row height must be set before the resource-load layout is applied,
        // because OnSetMainTableForShowingResourcesLoad reads it.
        _topRowHeight = PlanSettings.Default.ResourceLoadHeight;
        if (ViewModel.ShowAllResourcesLoads.Value) {
          OnSetMainTableForShowingResourcesLoad();
        }
        // Runs last, so the restored settings cannot show financial columns the user is not
        // allowed to see.
        UpdateFinanceColumnsVisibility();
      } catch (Exception e) {
        FileLogger.Log("Ошибка при загрузке пользовательских настроек плана: " + e);
      }
    }
    
    /// <summary>
    /// Returns false, so the early return in UpdateFinanceColumnsVisibility never fires and the
    /// financial-contour columns are always hidden.
    /// </summary>
    private bool IsFinancialContourEnabled {
      get {
        return false;
      }
    }

    /// <summary>
    /// This method only hides columns and never shows them. Financial-contour column types are
    /// hidden. Total and cumulative effort columns are hidden only when the user cannot read
    /// finances.
    /// </summary>
    private void UpdateFinanceColumnsVisibility() {
      if (CanReadFinance && IsFinancialContourEnabled) return;

      foreach (var column in gantt.Columns) {
        var type = column.GetPlanColumnType();
        if (SyrelinGanttControl.FinancialContourColumnTypes.Contains(type))
        {
          column.SetVisibility(false);
        }
        else if (type == PlanColumnType.TotalEffort || type == PlanColumnType.CumulativeEffort) {
          if (!CanReadFinance) column.SetVisibility(false);           
        }
      }
    }

    /// <summary>
    /// Nothing is saved in print mode. Financial columns are hidden before saving, so their
    /// visibility is not stored, and again after saving. The gantt and resource-load column
    /// collections are replaced by new ones, so entries from earlier saves are dropped. The
    /// custom-column collections are only created when null and are saved under the plan's SaveId.
    /// </summary>
    private void SaveUiSettings() {
      if (ViewModel.IsInPrintMode)
        return;
      try {
        UpdateFinanceColumnsVisibility();
        PlanSettings.Default.ShowResourceLoad = MenuItemShowResourceLoad.IsChecked.GetValueOrDefault();
        PlanSettings.Default.ShowCriticalPath = CriticalPath.IsChecked.GetValueOrDefault();
        PlanSettings.Default.ShowTasksExecution = ExecutionTask.IsChecked.GetValueOrDefault();
        PlanSettings.Default.ShowSummaryWork = SummaryTask.IsChecked.GetValueOrDefault();
        PlanSettings.Default.ShowCompletedTasks = ShowCompletedWork.IsChecked.GetValueOrDefault();
        PlanSettings.Default.ShowPlanGanttChart = ShowPlanGantt.IsChecked.GetValueOrDefault();
        PlanSettings.Default.ShowRibbon = !ribbon.IsMinimized;
        PlanSettings.Default.GanttTableRatio = gantt.GetResizerPosition().Item1;
        PlanSettings.Default.GanttColumnsWidth = new System.Collections.Specialized.StringCollection();
        PlanSettings.Default.GanttColumnsOrder = new System.Collections.Specialized.StringCollection();
        PlanSettings.Default.GanttColumnsVisibility = new System.Collections.Specialized.StringCollection();
        gantt.SaveTableSettings(PlanSettings.Default.GanttColumnsWidth);
        if (PlanSettings.Default.GanttCustomColumnsWidth == null) {
          PlanSettings.Default.GanttCustomColumnsWidth = new System.Collections.Specialized.StringCollection();
        }
        if (PlanSettings.Default.GanttCustomColumnsOrder == null) {
          PlanSettings.Default.GanttCustomColumnsOrder = new System.Collections.Specialized.StringCollection();
        }
        if (PlanSettings.Default.GanttCustomColumnsVisibility == null) {
          PlanSettings.Default.GanttCustomColumnsVisibility = new System.Collections.Specialized.StringCollection();
        }
        gantt.SaveCustomColumnsTableSettings(ViewModel.PlanInfo.Model.SaveId, PlanSettings.Default.GanttCustomColumnsWidth);
        AddToSettingsResourceLoadFilters();
        PlanSettings.Default.ResourceLoadColumnsWidth = new System.Collections.Specialized.StringCollection();
        PlanSettings.Default.ResourceLoadColumnsOrder = new System.Collections.Specialized.StringCollection();
        PlanSettings.Default.ResourceLoadColumnsVisibility = new System.Collections.Specialized.StringCollection();
        fxgantt.FlexyTable.SaveTableSettings(PlanSettings.Default.ResourceLoadColumnsWidth, PlanSettings.Default.ResourceLoadColumnsOrder, PlanSettings.Default.ResourceLoadColumnsVisibility);
        PlanSettings.Default.ShowChatPanel = ViewModel.ShowChat;
        // The live ActualWidth is stored only when the chat panel is visible and has a pixel
        // width. Otherwise the remembered width is kept.
        if (ViewModel.ShowChat && !ViewModel.IsTemplate) {
          PlanSettings.Default.ChatPanelWidth = ChatPanel.ActualWidth;  
        } else {
          PlanSettings.Default.ChatPanelWidth = _chatPanelWidth;
        }
        PlanSettings.Default.Save();
        UpdateFinanceColumnsVisibility();
      } catch (Exception e) {
        FileLogger.Log("Ошибка при сохранении пользовательских настроек плана: " + e);
      }
    }

    /// <summary>
    /// Resets all stored filters and flags first. They are filled in only when resource loads are
    /// shown and a resource model exists. For example, with positions P1 and P2 filtered and no
    /// department filter, the position flag is true with [P1, P2], and the department collection
    /// stays null with its flag false.
    /// </summary>
    private void AddToSettingsResourceLoadFilters()
    {
      PlanSettings.Default.ResourceLoadNameFilter = null;
      PlanSettings.Default.ResourceLoadPositionFilter = null;
      PlanSettings.Default.ResourceLoadDepartmentFilter = null;
      PlanSettings.Default.ResourceLoadIsNameFiltered = false;
      PlanSettings.Default.ResourceLoadIsPositionFiltered = false;
      PlanSettings.Default.ResourceLoadIsDepartmentFiltered = false;
      if (ViewModel.ShowAllResourcesLoads.Value) {
        // The row height is saved only while the resource-load row is shown, because its
        // ActualHeight means nothing when it is hidden.
        PlanSettings.Default.ResourceLoadHeight = TopRow.ActualHeight;
        if (ViewModel.ResourceModel != null) {
          if (ViewModel.ResourceModel.IsNameFiltered) {
            PlanSettings.Default.ResourceLoadIsNameFiltered = ViewModel.ResourceModel.IsNameFiltered;
            PlanSettings.Default.ResourceLoadNameFilter = ViewModel.ResourceModel.NameFilter;  
          }
          PlanSettings.Default.ResourceLoadPositionFilter = ViewModel.ResourceModel.IsPositionFiltered
                                                                ? new StringCollection()
                                                                : null;
          if (PlanSettings.Default.ResourceLoadPositionFilter != null) {
            PlanSettings.Default.ResourceLoadIsPositionFiltered = ViewModel.ResourceModel.IsPositionFiltered;
            PlanSettings.Default.ResourceLoadPositionFilter.AddRange(ViewModel.ResourceModel.PositionFilter.ToArray());  
          }
          
          PlanSettings.Default.ResourceLoadDepartmentFilter = ViewModel.ResourceModel.IsDivisionFiltered
                                                                  ? new StringCollection()
                                                                  : null;
          if (PlanSettings.Default.ResourceLoadDepartmentFilter != null) {
            PlanSettings.Default.ResourceLoadIsDepartmentFiltered = ViewModel.ResourceModel.IsDivisionFiltered;
            PlanSettings.Default.ResourceLoadDepartmentFilter.AddRange(ViewModel.ResourceModel.DivisionFilter.ToArray());  
          }
        }        
      }
    }

    /// <summary>
    /// Each flag decides whether the stored value or null is applied. Null means the filter is not
    /// used. The call does nothing when there is no resource model.
    /// </summary>
    private void RestoreFromSettingsResourceLoadFilters()
    {
      if (ViewModel.ResourceModel != null)
      {
        ViewModel.ResourceModel.NameFilter = PlanSettings.Default.ResourceLoadIsNameFiltered
                                                 ? PlanSettings.Default.ResourceLoadNameFilter
                                                 : null;
        ViewModel.ResourceModel.PositionFilter = PlanSettings.Default.ResourceLoadIsPositionFiltered
                                                     ? PlanSettings.Default.ResourceLoadPositionFilter
                                                       .Cast<string>()
                                                       .ToList()
                                                     : null;
        ViewModel.ResourceModel.DivisionFilter = PlanSettings.Default.ResourceLoadIsDepartmentFiltered
                                                     ? PlanSettings.Default.ResourceLoadDepartmentFilter
                                                       .Cast<string>()
                                                       .ToList()
                                                     : null;
      }
    }
    
    /// <summary>
    /// Reads and writes go straight to the view model. ActivityPropertyChanged reads this property
    /// on start and end changes.
    /// </summary>
    public bool ShowCriticalPath {
      get { return ViewModel.ShowCriticalPath; }
      set { ViewModel.ShowCriticalPath = value; }
    }

    /// <summary>
    /// The cast throws InvalidCastException when DataContext holds any other type. When DataContext
    /// is null, it returns null, which the null checks elsewhere rely on.
    /// </summary>
    private PlanViewModel ViewModel => (PlanViewModel)DataContext;

    /// <summary>
    /// For each activity in the model, sets the expanded state, copies the chart values into the
    /// work item, applies read-only, and hooks the change and undo events. Plan stages are
    /// recalculated from the task items afterwards. It does nothing when the gantt has no model.
    /// </summary>
    private void ActivitesObserve() {
      if (gantt?.GanttModel == null) return;
      for (int i = 0; i < gantt.GanttModel.AllActivities.Count(); i++)
      {
        var item = gantt.GanttModel.AllActivities[i]; 
        var work = item.GetDataSource();
        InitActivityIsExpandedProperty(work, item);
        InitWorkParametrs(work, item);
        InitIsReadOnlyProperty(work);
        item.PropertyChanged += ActivityPropertyChanged;
        item.ChildCollectionChanged += ActivityChildActivitiesCollectionChanged;
        item.BeforeActivityStartTimeChanging += OnBeforeActivityStartTimeChanging;
        item.ActivityStartTimeChanged += OnActivityStartTimeChanged;
        item.BeforeActivityDurationChanging += OnBeforeActivityDurationChanging;
        item.ActivityDurationChanged += OnActivityDurationChanged;
      }
      ViewModel.PlanStages.UpdatePlanStages(ViewModel.PlanInfo.Model.TaskItems);
    }

    /// <summary>
    /// Only sets read-only to true, when the plan is not editable. It never clears the flag.
    /// </summary>
    private void InitIsReadOnlyProperty(WorkViewModel work) {
      if (!ViewModel.IsEditableBase)
        work.IsReadOnly = true;
    }

    /// <summary>
    /// Copies the chart's duration, children, parent and effort hours into the work item. A leaf
    /// that is the last child of its parent calls UpdateAfterSettingParent, so this runs once per
    /// group of children, on the last one.
    /// </summary>
    private static void InitWorkParametrs(WorkViewModel work, IPlanActivity activity)
    {
      work.Model.Duration = activity.Duration;
      work.SetChildTasks(activity.ChildActivities.Select(act => act.GetDataSource()));
      work.SetParentTask(activity.Parent?.GetDataSource());
      work.Model.Effort = activity.Effort.TotalHours;
      if (!work.IsParent) {
        if (work.ParentTask?.ChildTasks?.LastOrDefault() == work)
          work.UpdateAfterSettingParent();
      }
    }

    /// <summary>
    /// The project activity and non-summary rows are skipped. A collapsed summary also passes its
    /// stored expanded state down through its whole subtree.
    /// </summary>
    private void InitActivityIsExpandedProperty(WorkViewModel work, IPlanActivity activityView) {
      if (work.IsProjectActivity || !activityView.IsSummary)
        return;
      activityView.IsExpanded = work.IsExpanded;
      if (!work.IsExpanded) {
        InitExpandTasks(activityView);
      }
    }

    /// <summary>
    /// Recursive walk that copies each work item's IsExpanded onto its activity. It stops at leaves
    /// and at activities without a data source.
    /// </summary>
    private void InitExpandTasks(IPlanActivity activity) {
      var work = activity.GetDataSource();
      if (work == null)
        return;
      activity.IsExpanded = work.IsExpanded;
      if (!activity.IsSummary)
        return;
      foreach (var child in activity.ChildActivities) {
        InitExpandTasks(child);
      }
    }

    /// <summary>
    /// Newly added activities have their duration, effort and children copied into their work and
    /// their handlers hooked. Removed activities have the same handlers unhooked. Other actions,
    /// such as Reset, Replace and Move, are ignored.
    /// </summary>
    private void OnGanttActivitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args) {
      switch (args.Action) {
      case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
        foreach (IPlanActivity newActivity in args.NewItems.Cast<IPlanActivity>()) {
          var work = newActivity.GetDataSource();
          work.Duration = newActivity.Duration;
          work.UpdateEffortRecursively();
          work.ChildTasks = newActivity.ChildActivities.Select(act => act.GetDataSource()).ToList();
          newActivity.PropertyChanged += ActivityPropertyChanged;
          newActivity.ChildCollectionChanged += ActivityChildActivitiesCollectionChanged;
          newActivity.BeforeActivityStartTimeChanging += OnBeforeActivityStartTimeChanging;
          newActivity.ActivityStartTimeChanged += OnActivityStartTimeChanged;
          newActivity.BeforeActivityDurationChanging += OnBeforeActivityDurationChanging;
          newActivity.ActivityDurationChanged += OnActivityDurationChanged;
        }
        break;
      case NotifyCollectionChangedAction.Remove:
        foreach (IPlanActivity oldActivity in args.OldItems.Cast<IPlanActivity>()) {
          oldActivity.PropertyChanged -= ActivityPropertyChanged;
          oldActivity.ChildCollectionChanged -= ActivityChildActivitiesCollectionChanged;
          oldActivity.BeforeActivityStartTimeChanging -= OnBeforeActivityStartTimeChanging;
          oldActivity.ActivityStartTimeChanged -= OnActivityStartTimeChanged;
          oldActivity.BeforeActivityDurationChanging -= OnBeforeActivityDurationChanging;
          oldActivity.ActivityDurationChanged -= OnActivityDurationChanged;
        }
        break;
      }
    }
    
    /// <summary>
    /// The sender must be a DataBoundPlanActivity, or the cast throws. When the chart start differs
    /// from the work's stored start, StartTimeCorrected is cleared. Parent and IsExpanded are
    /// mirrored into the work.
    /// </summary>
    private void ActivityPropertyChanged(object sender, PropertyChangedEventArgs e) {
      var act = (DataBoundPlanActivity)sender;
      var work = act.GetDataSource();
      switch (e.PropertyName) {
      case "Start":
        if (work.StartTime != act.Start) {
          work.StartTimeCorrected = false;
        }
        var a = ShowCriticalPath;
        break;
      case "End":
        var a1 = ShowCriticalPath;
        break;
      case "Duration":
        break;
      case "Times":
        break;
      // Chart effort is copied into the work only when the plan does not calculate summary tasks
      // automatically. Effort is stored as total hours.
      case "CumulativeEffort":
        if (!work.ParentPlan.IsAutoCalculateSummaryTask) {
          work.CumulativeEffort = act.Effort;
          work.Effort = act.Effort.TotalHours;
        }
        break;
      case "Parent":
        work.ParentTask = act.Parent?.GetDataSource();
        break;
      case "IsExpanded":
        work.IsExpanded = act.IsExpanded;
        break;
      }
    }
    
    /// <summary>
    /// Mirrors the activity's child list into its work item's ChildTasks each time the child
    /// collection changes.
    /// </summary>
    private void ActivityChildActivitiesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      IPlanActivity act = sender as IPlanActivity;
      if (act != null) {
        act.GetDataSource().ChildTasks = act.ChildActivities.Select(a => a.GetDataSource()).ToList();
      }
    }
    
    /// <summary>
    /// Opens a start-time undo transaction if none is open yet, so every change made during one
    /// start-time edit falls into a single undo step. OnActivityStartTimeChanged closes it.
    /// </summary>
    private void OnBeforeActivityStartTimeChanging(object sender, EventArgs args) {
      if (_activityStartTimeTransaction == null) {
        _activityStartTimeTransaction = new UndoTransaction("");
      }
    }

    private void OnActivityStartTimeChanged(object sender, EventArgs args) {
      _activityStartTimeTransaction?.Dispose();
      _activityStartTimeTransaction = null;
    }

    /// <summary>
    /// A duration change that happens while a start-time transaction is open joins that
    /// transaction. Otherwise it opens its own transaction, which OnActivityDurationChanged closes.
    /// </summary>
    private void OnBeforeActivityDurationChanging(object sender, EventArgs args) {
      if (_activityStartTimeTransaction != null) {
        return;
      }
      if (_activityDurationTransaction == null) {
        _activityDurationTransaction = new UndoTransaction("");
      }
    }

    private void OnActivityDurationChanged(object sender, EventArgs args) {
      if (_activityDurationTransaction != null) {
        _activityDurationTransaction.Dispose();
        _activityDurationTransaction = null;
      }
    }
    
    /// <summary>
    /// Pushes the inverse move onto the undo stack before moving, so undo runs MoveDownItem.
    /// IgnorePush keeps MoveRows from adding entries of its own and is reset in finally. An item at
    /// index 0 is not moved.
    /// </summary>
    private void MoveUpItem(IPlanActivity movedItem) {
      if (movedItem == null) {
        return;
      }
      UndoRedoManager.UndoRedoManager.Instance().Push(MoveDownItem, movedItem, "");
      try {
        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
        var index = movedItem.Parent?.ChildActivities.IndexOf(movedItem) ?? ViewModel.GanttModel.DataBoundActivities.IndexOf(movedItem);
        if (index <= 0)
          return;
        ViewModel.MoveRows(movedItem, movedItem.Parent, index - 1);
        gantt.SelectedItem = movedItem;
      }
      finally {
        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
      }
    }

    /// <summary>
    /// Same pattern as MoveUpItem, with MoveUpItem as the inverse. The last sibling is not moved.
    /// For example, with four siblings, index 3 stays in place and index 1 moves to 2. Top-level
    /// items use the project activity's children as siblings.
    /// </summary>
    private void MoveDownItem(IPlanActivity movedItem) {
      if (movedItem == null) {
        return;
      }
      UndoRedoManager.UndoRedoManager.Instance().Push(MoveUpItem, movedItem, "");
      try {
        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
        var siblings = movedItem.Parent?.ChildActivities ?? ViewModel.GanttModel.ProjectActivity.ChildActivities;
        int index = siblings.IndexOf(movedItem);
        if (index >= siblings.Count - 1)
          return;
        ViewModel.MoveRows(movedItem, movedItem.Parent, index + 1);
        gantt.SelectedItem = movedItem;
      }
      finally {
        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
      }
    }

    /// <summary>
    /// Returns the activity's Id, not its position among its siblings.
    /// </summary>
    private int GetActivityIndex(IPlanActivity activityView) {
      return activityView.Id;
    }
    
    /// <summary>
    /// Saves the UI settings when the host window is closing.
    /// </summary>
    public void OnParentWindowClosing() { SaveUiSettings(); }
    
    /// <summary>
    /// Right after a work edit ends, the chart selection is set back to the view model's activity
    /// and the flag is cleared, so this one selection event does not overwrite the view model.
    /// Otherwise the selection, without repeats, is pushed to the view model.
    /// </summary>
    private void GanttSelectionChanged(object sender, SelectionChangedEventArgs e) {
      if (gantt?.SelectedActivity == null || ViewModel == null) {
        return;
      }
      if (ViewModel.IsWorkEditFinished) {
        gantt.SelectedActivity = ViewModel.SelectedActivity;
        ViewModel.IsWorkEditFinished = false;
        return;
      }
      ViewModel.SelectedActivity = gantt.SelectedActivity;
      ViewModel.SelectedActivities = gantt.SelectedActivities.Distinct().ToList();
    }
    
    /// <summary>
    /// Deletes only when the view model's delete command can execute. Otherwise the request is
    /// ignored.
    /// </summary>
    private void GanttDeleteRequest() {
      if (ViewModel.DeleteCommand.Command.CanExecute(null)) {
        ViewModel.DeleteCommand.Command.Execute(null);
      }
    }
    
    private void GanttEditRequest() {
      if (ViewModel.EditCommand.Command.CanExecute(null)) {
        ViewModel.EditCommand.Command.Execute(null);
      }
    }

    /// <summary>
    /// A remembered height gives the resource-load row a fixed pixel size, and zero gives it a star
    /// size. The other row always takes the remaining space. The saved filters are applied again
    /// each time the panel is shown.
    /// </summary>
    private void OnSetMainTableForShowingResourcesLoad() {
      if (_topRowHeight == 0) {
        TopRow.Height = new GridLength(1, GridUnitType.Star);
      } else {
        TopRow.Height = new GridLength(_topRowHeight);
      }
      BottomRow.Height = new GridLength(1, GridUnitType.Star);
      RestoreFromSettingsResourceLoadFilters();
    }
    
    /// <summary>
    /// Remembers the current height, so that showing the panel again restores it. The other row is
    /// then sized Auto.
    /// </summary>
    private void OnSetMainTableForHidingResourcesLoad() {
      _topRowHeight = TopRow.ActualHeight;
      TopRow.Height = new GridLength(1, GridUnitType.Star);
      BottomRow.Height = GridLength.Auto;
    }

    /// <summary>
    /// Waits for the project-list command to finish before returning from this page with its view
    /// model. The command must be an AsyncRelayCommand, or the cast throws.
    /// </summary>
    private async void ButtonReturnOnClick(object sender, RoutedEventArgs e) {
      await ((AsyncRelayCommand)ViewModel.ProjectListCommand.Command).ExecuteAsync(null);
      OnReturn(new ReturnEventArgs<PlanViewModel>(ViewModel));
    }
    
    /// <summary>
    /// Sets the Gantt reference on the view model if SetProjectGanttModelConnection has not done
    /// so, scales the chart to fit when allowed, and then restores the plan-specific settings.
    /// </summary>
    private void OnGanttLoaded(object sender, RoutedEventArgs e) {
      if (ViewModel.GC == null) {
        ViewModel.GC = gantt;
      }

      SetGanttScrollChangeHandling();
      if (ViewModel.ScaleToFitCommand.Command.CanExecute(EventArgs.Empty))
        ViewModel.ScaleToFitCommand.Command.Execute(EventArgs.Empty);
      ViewModel.RestorePlanSpecificSettings();
    }
    
    private void OnGanttUnloaded(object sender, RoutedEventArgs e) {
      UnSetGanttScrollChangeHandling();
    }
    
    /// <summary>
    /// Builds a suffix of the form ` [word "name"]`, where the word is the localized template or
    /// plan term. For example, a plan named X gets ` [word "X"]`. The suffix is added only when an
    /// IWindowTitleSetter service can be resolved.
    /// </summary>
    private void SetWindowTitle() {
      if (_windowTitleChanger == null) {
        _windowTitleChanger = new WindowTitleChanger();
      }
      var titleAddition = " [" + (ViewModel.IsTemplate ? LocalizationResources.TemplateLowerCase1 : ResourceHelper.PlanToProject(LocalizationResources.PlanLowerCase1, LocalizationResources.PlanLowerCase1Network)) + " \"" + ViewModel.PlanInfo.PlanName + "\"]";
      var windowTitleSetter = ViewModel?.Services.GetService<IWindowTitleSetter>();
      if (windowTitleSetter != null) {
        _windowTitleChanger.AddToWindowTitle(titleAddition, windowTitleSetter);
      }
    }

    private void ResetWindowTitle() {
      var windowTitleSetter = ViewModel?.Services.GetService<IWindowTitleSetter>();
      if (windowTitleSetter != null) {
        _windowTitleChanger.ChangeTitleToStarted(windowTitleSetter);
      }
    }
    
    /// <summary>
    /// Order matters. The title is reset while the view model is still available, the plan is
    /// marked closed, and the service, event and binding hooks are removed. The resource chart is
    /// disposed, and the view model is disposed with saveCommands. DataContext is cleared last, and
    /// the DataContext handler then returns early. Most steps check for null, and the fields are
    /// set to null, so a second call finds little left to do.
    /// </summary>
    private void Dispose(bool saveCommands) {
      ResetWindowTitle();
      if (ViewModel?.PlanInfo != null)
        ViewModel.PlanInfo.IsOpened = false;
      var dbService = ViewModel?.Services.GetService<IDataBaseService>();
      if (dbService != null) {
        dbService.PluginUnload -= OnPluginUnload;
        if (ViewModel != null) {
          dbService.PluginUnload -= ViewModel.OnPluginUnLoaded;
        }
      }
      UnSynchronizeGantts();
      TryUnsubscribe();
      if (ribbon != null) {
        System.Windows.Data.BindingOperations.ClearAllBindings(ribbon);
        ribbon.ItemsSource = null;
        ribbon = null;
      }

      if (fxgantt?.FlexyTable != null) {
        System.Windows.Data.BindingOperations.ClearAllBindings(fxgantt.FlexyTable);
      }
      if (fxgantt != null) {
        System.Windows.Data.BindingOperations.ClearAllBindings(fxgantt);
        fxgantt.Dispose();
        fxgantt = null;
      }
      if (gantt != null) {
        gantt.Loaded -= OnGanttLoaded;
        gantt.Unloaded -= OnGanttUnloaded;
        System.Windows.Data.BindingOperations.ClearAllBindings(gantt);
        gantt = null;
      }
      System.Windows.Data.BindingOperations.ClearAllBindings(this);
      ViewModel?.Dispose(saveCommands);
      DataContext = null;
    }

    #region IGanttsSynchronizator

    /// <summary>
    /// Synchronizes now if the resource chart is already loaded. Otherwise the synchronization is
    /// deferred to its GanttChartLoaded event.
    /// </summary>
    public void SynchronizeGantts() {
      if (fxgantt.IsGanttChartLoaded) {
        OnSynchronizeGantts();
      } else {
        fxgantt.GanttChartLoaded += (sender, args) => {
          OnSynchronizeGantts();
        };
      }
    }

    /// <summary>
    /// Each undo step checks for null on its own, so this can run during Dispose after parts of the
    /// controls are gone.
    /// </summary>
    public void UnSynchronizeGantts() {
      UnSynchronizeZooming();
      UnSynchronizeGanttsScrolling();
      UnSynchronizeAnchorTimes();
      UnSynchronizeGanttsWidth();
    }

    /// <summary>
    /// Zoom, scrolling, width and anchor times are linked in this order, and the resource chart
    /// settings are refreshed at the end.
    /// </summary>
    private void OnSynchronizeGantts() {
      SynchronizeZooming();
      SynchronizeGanttsScrolling();
      SynchronizeGanttsWidth();
      SynchronizeAnchorTimes();
      UpdateFlexyGanttSettings();
    }

    private void UpdateFlexyGanttSettings() {
      
    }

    #region Ширина гантов

    private void SynchronizeGanttsWidth() {
    }

    /// <summary>
    /// Clears the width bindings on the first and third column definitions of the resource chart's
    /// top grid, so the grid must have at least three columns.
    /// </summary>
    private void UnSynchronizeGanttsWidth() {
      if (fxgantt?.TopGridContainer == null)
        return;
      BindingOperations.ClearBinding(fxgantt.TopGridContainer.ColumnDefinitions[0], System.Windows.Controls.ColumnDefinition.WidthProperty);
      BindingOperations.ClearBinding(fxgantt.TopGridContainer.ColumnDefinitions[2], System.Windows.Controls.ColumnDefinition.WidthProperty);
    }

    #endregion
    #region Зуминг

    /// <summary>
    /// The main chart follows the resource chart's zoom through FlexyGanttZoomed.
    /// </summary>
    private void SynchronizeZooming() {
      fxgantt.Zoomed += FlexyGanttZoomed;
    }

    private void UnSynchronizeZooming() {
      if (gantt != null && fxgantt != null)
        fxgantt.Zoomed -= FlexyGanttZoomed;
    }

    /// <summary>
    /// Copies the resource chart's time unit width to the main chart only when they differ by more
    /// than 0.02. For example, 10.00 against 10.01 is left alone, while 10.00 against 10.05 is
    /// copied.
    /// </summary>
    private void FlexyGanttZoomed(object sender, ZoomedEventArgs args) {
      if (Math.Abs(gantt.BaseTimeUnitWidth - fxgantt.BaseTimeUnitWidth) > 0.02) {
        gantt.BaseTimeUnitWidth = fxgantt.BaseTimeUnitWidth;
      }
    }

    /// <summary>
    /// Mirror of FlexyGanttZoomed: the main chart's time unit width is copied to the resource chart
    /// under the same 0.02 tolerance.
    /// </summary>
    private void GanttZoomed(object sender, ZoomedEventArgs args) {
      if (Math.Abs(gantt.BaseTimeUnitWidth - fxgantt.BaseTimeUnitWidth) > 0.02) {
        fxgantt.BaseTimeUnitWidth = gantt.BaseTimeUnitWidth;
      }    
    }

    #endregion
    #region Прокрутка

    /// <summary>
    /// The handler is removed before it is added, so repeated synchronization keeps a single
    /// handler. Endless scrolling is turned on for the resource chart.
    /// </summary>
    private void SynchronizeGanttsScrolling() {
      fxgantt.GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
      fxgantt.GanttChart.ScrollViewerElement.ScrollChanged += FlexyGanttScrollChanged;
      fxgantt.GanttChart.SetEndlessScrollEnabled(true);
    }

    private void UnSynchronizeGanttsScrolling() {
      if (fxgantt?.GanttChart?.ScrollViewerElement != null)
        fxgantt.GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
    }

    private void FlexyGanttScrollChanged(object sender, ScrollChangedEventArgs e) {
      Math.Abs(e.HorizontalChange);
    }

    /// <summary>
    /// Copies the main chart's horizontal offset to the resource chart only when the offset really
    /// moved, resource loads are shown, and the view is not at either edge. For example, with
    /// extent 1000, viewport 200 and offset 800, the right-edge test gives 0 and the change is
    /// skipped.
    /// </summary>
    private void GanttScrollChanged(object sender, ScrollChangedEventArgs e) {
      if (Math.Abs(e.HorizontalChange) < 1.0E-05 || !ViewModel.ShowAllResourcesLoads.Value
        || (Math.Abs(e.HorizontalOffset) < 1.0E-05
        || Math.Abs(e.ExtentWidth) - Math.Abs(e.HorizontalOffset + e.ViewportWidth) < 1.0E-05)) {
        return;
      }
      fxgantt.GanttChart.ScrollViewerElement.ScrollToHorizontalOffset(e.HorizontalOffset);
    }
    #endregion

    #region Временное совпадение

    /// <summary>
    /// Hooks the resource chart's anchor-time change to FlexyChartOnAnchorTimeChanged.
    /// UnSynchronizeAnchorTimes removes it again.
    /// </summary>
    private void SynchronizeAnchorTimes() {
      fxgantt.GanttChart.AnchorTimeChanged += FlexyChartOnAnchorTimeChanged;
    }

    private void UnSynchronizeAnchorTimes() {
      if (fxgantt?.GanttChart != null)
        fxgantt.GanttChart.AnchorTimeChanged -= FlexyChartOnAnchorTimeChanged;
    }
    
    private void GanttChartOnAnchorTimeChanged(object sender, EventArgs e)
    {
    }

    private void FlexyChartOnAnchorTimeChanged(object sender, EventArgs e)
    {
    }
    #endregion
    #endregion

    #region IPlanScrollViewSetter
    public void SetGanttScrollChangeHandling() {
    }

    public void UnSetGanttScrollChangeHandling() {
    }
    #endregion

    #region IProgressBar implementation

    /// <summary>
    /// The progress service is looked up on every call. Without a view model or the service, both
    /// methods do nothing.
    /// </summary>
    public void ShowProgressBar(string caption = null) {
      var service = ViewModel?.Services.GetService<IGlobalProgressBarService>();
      service?.Start(caption);
    }

    public void HideProgressBar() {
      var service = ViewModel?.Services.GetService<IGlobalProgressBarService>();
      service?.Stop();
    }
    #endregion

    /// <summary>
    /// A cleared selection passes Guid.Empty to the view model as the base plan id.
    /// </summary>
    private void OnBasePlanSelected(object sender, SelectionChangedEventArgs e) {
      var selectedPlan = (BasePlanViewModel) ((ListBox) sender).SelectedItem;
      ViewModel.SetBasePlan(selectedPlan?.Id ?? Guid.Empty);
}

    /// <summary>
    /// Finds the column by Guid and remembers its width, then removes it and builds it again for
    /// the new type. Because Columns.Add appends, the rebuilt column moves to the end of the list.
    /// A saved width of zero or less hides it. Otherwise the old width is applied again.
    /// </summary>
    private void RetypeCustomColumn(PlanCustomFieldViewModel planCustomField) {
      ColumnDefinitionBase nameColumn = null;
      foreach (ColumnDefinitionBase column in gantt.Columns) {
        if (column.GetColumnGuid() != planCustomField.Guid) {
          continue;
        }
        nameColumn = column;
        break;
      }
      if (nameColumn == null) {
        return;
      }
      var width = nameColumn.Width;
      gantt.Columns.Remove(nameColumn);
      GenerateCustomColumn(planCustomField);
      ColumnDefinitionBase newNameColumn = null;
      foreach (ColumnDefinitionBase column in gantt.Columns) {
        if (column.GetColumnGuid() != planCustomField.Guid) {
          continue;
        }
        newNameColumn = column;
        break;
      }
      if (newNameColumn == null) {
        return;
      }
      if (width.Value <= 0) {
        gantt.Hide(newNameColumn);
      } else {
        gantt.SetWidth(newNameColumn, width.Value);
      }
      gantt.RenderUiElement();
    }

    /// <summary>
    /// Looks the column up by Guid, removes it, and renders the chart again. It does nothing when
    /// no column matches.
    /// </summary>
    private void RemoveCustomColumn(PlanCustomFieldViewModel planCustomField) {
      ColumnDefinitionBase nameColumn = gantt.GetColumnByGuid(planCustomField.Guid);
      if (nameColumn == null) {
        return;
      }
      RemoveCustomColumn(nameColumn);
      gantt.RenderUiElement();
    }

    private void RemoveCustomColumn(ColumnDefinitionBase removingColumn) {
      gantt.Columns.RemoveAt(gantt.Columns.IndexOf(removingColumn));
    }

    /// <summary>
    /// Only the first column with a matching Guid is considered. Its header is changed only when
    /// the text differs, but the chart is always rendered again.
    /// </summary>
    private void RenameCustomColumn(PlanCustomFieldViewModel planCustomField) {
      foreach (ColumnDefinitionBase column in gantt.Columns) {
        if (column.GetColumnGuid() != planCustomField.Guid) {
          continue;
        }
        if ((string) column.Header == planCustomField.Name) {
          break;
        }
        gantt.SetHeader(column, planCustomField.Name);
        break;
      }
      gantt.RenderUiElement();
    }
    
    /// <summary>
    /// Widths saved under this plan's SaveId are used per field Guid. Fields without a saved width
    /// get the default width. Nothing happens when there is no view model or there are no custom
    /// fields.
    /// </summary>
    private void GenerateCustomColumns() {
      if (ViewModel == null || !ViewModel.PlanCustomFields.Any()) {
        return;
      }
      var savedColumnsWidths = gantt.GetCustomFieldWidths(ViewModel.PlanInfo.Model.SaveId,
                                                          PlanSettings.Default.GanttCustomColumnsWidth);
      foreach (var planCustomField in ViewModel.PlanCustomFields) {
        if (savedColumnsWidths.TryGetValue(planCustomField.Guid, out var width)) {
          GenerateCustomColumn(planCustomField, width);
        }
        else {
          GenerateCustomColumn(planCustomField);
        }
      }
      gantt.RenderUiElement();      
    }

    /// <summary>
    /// A width of zero or less creates the column at the default width and hides it. A positive
    /// width creates it at that width. The column is tagged with its type and Guid, so the Guid
    /// lookups elsewhere can find it, and it is appended at the end.
    /// </summary>
    private ColumnDefinition GenerateCustomColumn(PlanCustomFieldViewModel planCustomField, double width = TelerikExtentions.DefaultColumnWidth)
    {
      // Binding path that indexes the row's custom field dictionary by the field's Guid text. The
      // value bindings append StringValue or DoubleValue to this path.
      var dataContext = $"DataSource.CustomFieldsDictionary[{planCustomField.Guid}]";
      ColumnDefinition column;

      if (width <= 0) {
        column = CreateCustomColumn(planCustomField);
        column.SetVisibility(false);
      }
      else {
        column = CreateCustomColumn(planCustomField, width);
      }
      column.SetPlanColumnType(PlanColumnType.CustomFields);
      column.SetColumnGuid(planCustomField.Guid);
      // Only String and Double fields get a generated visual tree. Any other type keeps the
      // templates loaded by CreateCustomColumn.
      switch (planCustomField.Type) {
      case CustomFieldType.String:
        SetStringStyleVisualTree(column, dataContext);
        break;
      case CustomFieldType.Double:
        SetDoubleStyleVisualTree(column, dataContext);
        break;
      }
      gantt.Columns.Add(column);
      return column;      
    }

    /// <summary>
    /// Loads the custom-field template dictionary from its pack URI on each call. Double fields get
    /// the double templates, and every other type gets the string templates. A width of zero or
    /// less becomes 1. The Tag marks the column as a property column.
    /// </summary>
    private ColumnDefinition CreateCustomColumn(PlanCustomFieldViewModel planCustomField, double width = TelerikExtentions.DefaultColumnWidth) {
      var dictionary = new ResourceDictionary();
      dictionary.Source = new Uri("pack://application:,,,/Elvedex.SYRELIN.Application;component/Styles/CustomFieldTemplates.xaml", UriKind.RelativeOrAbsolute);
      string visualTreeKey, editTemplateKey;
      if (planCustomField.Type == CustomFieldType.Double) {
        visualTreeKey = "PlanDoubleCellTemplate";
        editTemplateKey = "PlanDoubleCellEditTemplate";
      }
      else {
        visualTreeKey = "PlanStringCellTemplate";
        editTemplateKey = "PlanStringCellEditTemplate";
      }
      var column = new ColumnDefinition {
        Header = planCustomField.Name,
        Width = Telerik.Windows.Controls.ColumnLength.FromDouble(width <= 0 ? 1 : width),
        CellTemplate = dictionary[visualTreeKey] as DataTemplate,
        CellEditTemplate = dictionary[editTemplateKey] as DataTemplate
      };
      column.SetValue(FrameworkElement.TagProperty, GanttColumnDescription.Property);
      return column;
    }

    /// <summary>
    /// Display cell: a TextBlock whose DataContext is bound to OriginalEvent, showing the value
    /// with the "R" format in the current culture. Edit cell: a read-only TextBlock shown when
    /// CanEditDoubleValue is false, and a TextBox shown when it is true, with the value bound
    /// two-way to its Tag. The visual trees replace those of the loaded templates.
    /// </summary>
    private void SetDoubleStyleVisualTree(ColumnDefinition column, string dataContext)
    {
      var visualElement = new FrameworkElementFactory(typeof(Grid));
      var textBoxBoundElement = new FrameworkElementFactory(typeof(Grid));
      // "R" writes the shortest text that round-trips the double, with the culture's decimal
      // separator and no grouping. For example, 1234.5 shows as 1234,5 in a culture that uses a
      // comma.
      var doubleStringBinding = new CommonBinding(dataContext + ".DoubleValue")
      {
        StringFormat = "R",
        Mode = BindingMode.OneWay,
        ConverterCulture = CultureInfo.CurrentCulture,
        NotifyOnTargetUpdated = true,
        NotifyOnSourceUpdated = true
      };
      var doubleBinding = new CommonBinding(dataContext + ".DoubleValue")
      {
        Mode = BindingMode.TwoWay,
        NotifyOnTargetUpdated = true
      };
      var canEditBinding = new CommonBinding("DataSource.CanEditDoubleValue")
      {
        Mode = BindingMode.OneWay,
        NotifyOnTargetUpdated = true,
        Converter = new Telerik.Windows.Controls.BooleanToVisibilityConverter()
      };
      var canNotEditBinding = new CommonBinding("DataSource.CanEditDoubleValue")
      {
        Mode = BindingMode.OneWay,
        NotifyOnTargetUpdated = true,
        Converter = new Telerik.Windows.Controls.InvertedBooleanToVisibilityConverter()
      };
      var textBlock = new FrameworkElementFactory(typeof(TextBlock));
      textBlock.SetBinding(FrameworkElement.DataContextProperty, new CommonBinding("OriginalEvent"));
      textBlock.SetBinding(TextBlock.TextProperty, doubleStringBinding);
      var editableTextBlockStyle = gantt.Resources["EditableTextBlockStyle"];
      textBlock.SetValue(FrameworkElement.StyleProperty, editableTextBlockStyle);

      var readOnlyTextBlock = new FrameworkElementFactory(typeof(TextBlock));
      readOnlyTextBlock.SetBinding(TextBlock.TextProperty, doubleStringBinding);
      readOnlyTextBlock.SetBinding(VisibilityProperty, canNotEditBinding);
      readOnlyTextBlock.SetValue(FrameworkElement.StyleProperty, editableTextBlockStyle);
      readOnlyTextBlock.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 1, 4, 0));

      var textBox = new FrameworkElementFactory(typeof(TextBox));
      textBox.SetBinding(FrameworkElement.TagProperty, doubleBinding);
      textBox.SetBinding(VisibilityProperty, canEditBinding);
      var style = gantt.Resources["CurrencyTextBoxStyle"];
      textBox.SetValue(FrameworkElement.StyleProperty, style);
      textBox.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 1, 4, 0));

      visualElement.AppendChild(textBlock);
      textBoxBoundElement.AppendChild(readOnlyTextBlock);
      textBoxBoundElement.AppendChild(textBox);
      
      column.CellTemplate.VisualTree = visualElement;
      column.CellEditTemplate.VisualTree = textBoxBoundElement;
    }

    /// <summary>
    /// Display cell: a one-way TextBlock whose DataContext is bound to OriginalEvent. Edit cell: a
    /// TextBox bound two-way to StringValue. There is no read-only variant, unlike the double
    /// column.
    /// </summary>
    private void SetStringStyleVisualTree(ColumnDefinition column, string dataContext)
    {
      var visualElement = new FrameworkElementFactory(typeof(Grid));
      var textBoxBoundElement = new FrameworkElementFactory(typeof(Grid));
      var stringBinding = new CommonBinding(dataContext + ".StringValue")
      {
        Mode = BindingMode.OneWay,
        NotifyOnTargetUpdated = true
      };
      var stringEditBinding = new CommonBinding(dataContext + ".StringValue")
      {
        Mode = BindingMode.TwoWay,
        NotifyOnTargetUpdated = true
      };
      var textBlock = new FrameworkElementFactory(typeof(TextBlock));
      textBlock.SetBinding(FrameworkElement.DataContextProperty, new CommonBinding("OriginalEvent"));
      textBlock.SetBinding(TextBlock.TextProperty, stringBinding);
      var editableTextBlockStyle = gantt.Resources["EditableTextBlockStyle"];
      textBlock.SetValue(FrameworkElement.StyleProperty, editableTextBlockStyle);

      var textBox = new FrameworkElementFactory(typeof(TextBox));
      textBox.SetBinding(TextBox.TextProperty, stringEditBinding);
      textBox.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 1, 4, 0));

      visualElement.AppendChild(textBlock);
      textBoxBoundElement.AppendChild(textBox);
      
      column.CellTemplate.VisualTree = visualElement;
      column.CellEditTemplate.VisualTree = textBoxBoundElement;
    }

    /// <summary>
    /// Returns the page's PlanViewModel, cast from DataContext.
    /// </summary>
    public NavigationTargetViewModel GetViewModel() { return ViewModel; }
    
    /// <summary>
    /// Switches the close icon image on hover. DelButton_OnMouseLeave switches it back.
    /// </summary>
    private void DelButton_OnMouseEnter(object sender, MouseEventArgs e)
    {
      DpiImage button = sender as DpiImage;
      if (button != null)
      {
        button.IconName = "CloseBlue";
      }
    }
    
    private void DelButton_OnMouseLeave(object sender, MouseEventArgs e)
    {
      DpiImage button = sender as DpiImage;
      if (button != null)
      {
        button.IconName = "CloseGrey";
      }
    }
    
    /// <summary>
    /// Hides the chat panel by clearing ShowChat on the view model.
    /// </summary>
    private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
    {
      ViewModel.ShowChat = false;
    }
    
    /// <summary>
    /// Switches the settings icon image on hover. NotificationSettings_OnMouseLeave switches it
    /// back.
    /// </summary>
    private void NotificationSettings_OnMouseEnter(object sender, MouseEventArgs e)
    {
      DpiImage button = sender as DpiImage;
      if (button != null)
      {
        button.IconName = "SettingsBlue";
      }
    }
    
    private void NotificationSettings_OnMouseLeave(object sender, MouseEventArgs e)
    {
      DpiImage button = sender as DpiImage;
      if (button != null)
      {
        button.IconName = "SettingsGrey";
      }
    }

    /// <summary>
    /// Toggles the settings popup of the chat on the selected tab, anchors it to the clicked image,
    /// and closes the other chat's popup, so at most one of them stays open.
    /// </summary>
    private void NotificationSettings_OnClick(object sender, MouseButtonEventArgs e)
    {
      if (sender is DpiImage clicked)
      {
        if (PlanChatTabItem.IsSelected)
        {
          PlanChatControl.SettingPopup.PlacementTarget = clicked;
          PlanChatControl.SettingPopup.IsOpen = !PlanChatControl.SettingPopup.IsOpen;
          WorkChatControl.SettingPopup.IsOpen = false;
          return;
        }

        if (WorkChatTabItem.IsSelected)
        {
          WorkChatControl.SettingPopup.PlacementTarget = clicked;
          WorkChatControl.SettingPopup.IsOpen = !WorkChatControl.SettingPopup.IsOpen;
          PlanChatControl.SettingPopup.IsOpen = false;
        }
      }
    }
        
    private void ChatPanel_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Public dispose, with saveCommands set to false.
    /// </summary>
    public void Dispose() {
      Dispose(false);
    }

    /// <summary>
    /// A chat control is set up again only when its tab becomes selected and it was not the last
    /// one set up. The notification button's DataContext is bound to PlanChat or SelectedWorkChat,
    /// resolved against the inherited data context, so it follows the chat on the active tab.
    /// </summary>
    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (PlanChatTabItem.IsSelected)
      {   
        if (e.AddedItems.Count > 0 && !Equals(_lastSelectedItem, PlanChatTabItem))
        {
          PlanChatControl.SetupUi(false);
          _lastSelectedItem = PlanChatTabItem;
        }
                
        var binding = new CommonBinding("PlanChat")
        {
          Mode = BindingMode.OneWay,
          NotifyOnTargetUpdated = true,
          NotifyOnSourceUpdated = true
        };
        NotificationSettingsButton.SetBinding(FrameworkElement.DataContextProperty, binding);
      }

      if (WorkChatTabItem.IsSelected) 
      {
        if (e.AddedItems.Count > 0 && !Equals(_lastSelectedItem, WorkChatTabItem))
        {
          WorkChatControl.SetupUi(false);
          _lastSelectedItem = WorkChatTabItem;
        }

        var binding = new CommonBinding("SelectedWorkChat")
        {
          Mode = BindingMode.OneWay,
          NotifyOnTargetUpdated = true,
          NotifyOnSourceUpdated = true
        };
        NotificationSettingsButton.SetBinding(FrameworkElement.DataContextProperty, binding);
      }
    }

    /// <summary>
    /// When the busy indicator changes visibility and is not busy, the chat properties are
    /// refreshed and the work chat UI is set up again.
    /// </summary>
    private void ChatBusyIndicator_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (ChatBusyIndicator.IsBusy == false)
      {
        ViewModel.UpdateChatProperties();
        WorkChatControl?.SetupUi(false);
      }
    }
  }
}
