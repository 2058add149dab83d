/*
 * Drives the plan list page, a Gantt view whose table lists plans and whose chart shows their
 * baseline dates, bound to the PlanListViewModel taken from the DataContext. The view model asks
 * for UI work through events such as dialogs, file pickers, custom column changes and plan
 * selection; OnDataContextChanged subscribes to them and TryUnsubscribeEvents and Dispose detach
 * them. Column widths, order and visibility, sort, group expansion, ribbon state and chart scale
 * are kept in PlanListSettings.Default. FxTable_OnLoaded snapshots default settings and then
 * restores the user's. Unload, window closing, plugin unload, the layouts dialog and Dispose save
 * them. Cell editing is gated by column type, plan busy flags and finance permission, and the
 * table's validity reaches the view model through IsValid.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Win32;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using Elvedex.SYRELIN.WpfTools.UserHelp;
using Elvedex.SYRELIN.Application.Controls;
using Elvedex.SYRELIN.Application.Controls.WorkDialogControls;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.Interfaces;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Elvedex.SYRELIN.Application.ViewModel.Layouts;
using Elvedex.SYRELIN.Application.ViewModel.Scheduler;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Controls;
using Elvedex.SYRELIN.Controls.Controls;
using Elvedex.SYRELIN.Controls.Models;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools;
using Elvedex.SYRELIN.WpfTools.Bindings;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Telerik.Windows;
using Telerik.Windows.Controls;
using static Telerik.Windows.Controls.Windows8Palette;
using Xceed.Wpf.Toolkit.Primitives;

using GanttGridHelper = Elvedex.SYRELIN.Application.Helpers.Helper;
using Helper = Elvedex.SYRELIN.Application.Helpers.Helper;
using Path = System.Windows.Shapes.Path;

namespace Elvedex.SYRELIN.Application.View
{
	/// <summary>
	///     Логика взаимодействия для PlansListView.xaml
	/// </summary>
	public partial class PlansListView : Page, IValidationChecker, IGanttScaler, IClosablePage, IDisposable, ISyrelinPage
	{
		/// <summary>
		/// The one open header filter popup. OnFilterCall closes it before opening another, and
		/// OnPopupFilterOnClosed clears it.
		/// </summary>
		private Popup _popupFilter;
		/// <summary>
		/// Context menu popup opened from a header click. HeaderColumnClick closes the previous one
		/// before creating a new one.
		/// </summary>
		private GanttHeaderContextMenuPopup _popupHeader;

		/// <summary>
		/// Header of the column whose text filter is active, or null. It is used to switch that
		/// column's filter icon off when a different column gets filtered.
		/// </summary>
		private DataGridColumnHeader _lastFilteredColumn;
		
		/// <summary>
		/// Column types that HideCollapsedByDefaultColumns collapses when the table loads. Saved
		/// user visibility, restored afterwards, can show them again.
		/// </summary>
		private static readonly HashSet<PlanListColumnType> CollapsedByDefaultColumnTypes = new HashSet<PlanListColumnType>
		{
			PlanListColumnType.Priority,
			PlanListColumnType.TasksStartTime,
			PlanListColumnType.TasksEndTime,
			PlanListColumnType.TasksDuration,
			PlanListColumnType.Project,
			PlanListColumnType.Author,
			PlanListColumnType.ProjectRealStartTime,
			PlanListColumnType.ProjectRealEndTime,
			PlanListColumnType.PaidCost,
			PlanListColumnType.BaseEffort,
			PlanListColumnType.Icon,
			PlanListColumnType.Budget,
			PlanListColumnType.PlannedValue,
			PlanListColumnType.ActualCost,
			PlanListColumnType.EarnedValue,
			PlanListColumnType.CostVariance,
			PlanListColumnType.ScheduleVariance
		};

		/// <summary>
		/// Column types treated as financial. UpdateFinanceColumnsVisibility shows or collapses all
		/// of them together and makes them read-only whenever it collapses them.
		/// </summary>
		private static readonly HashSet<PlanListColumnType> FinancialContourColumnTypes = new HashSet<PlanListColumnType>
		{
			PlanListColumnType.PlannedCost,
			PlanListColumnType.PaidCost,
			PlanListColumnType.Budget,
			PlanListColumnType.PlannedValue,
			PlanListColumnType.ActualCost,
			PlanListColumnType.EarnedValue,
			PlanListColumnType.CostVariance,
			PlanListColumnType.CostPerformance,
			PlanListColumnType.ScheduleVariance,
			PlanListColumnType.SchedulePerformanceIndex
		};

		/// <summary>
		/// Handler delegates kept in fields so AddHandler and RemoveHandler are given the same
		/// instances. Dispose sets them to null, after which UpdateColumnHeaders attaches no more
		/// handlers.
		/// </summary>
		private MouseButtonEventHandler _headerMouseLeftButtonUpEventHandler;
		private MouseButtonEventHandler _headerMouseLeftButtonDownEventHandler;
		private MouseEventHandler _headerMouseMoveEventHandler;

		/// <summary>
		/// Maps a column index to the header that currently carries the mouse handlers. It is
		/// rebuilt on each table layout pass and pruned when a header unloads.
		/// </summary>
		private readonly Dictionary<int, DataGridColumnHeader> _columnHeaders = new Dictionary<int, DataGridColumnHeader>();

		/// <summary>
		/// Point of the last single left press on a header, and whether that press still counts.
		/// The mouse-move handler clears the flag once movement passes the system drag threshold.
		/// </summary>
		private Point _dragStartPoint;
		private bool _isMouseDown;
        /// <summary>
        /// Editing element of the cell being edited, captured when the cell is prepared for edit so
        /// the key-press path can prepare it. It is reset when the edit ends.
        /// </summary>
        FrameworkElement _currentEditingElement;
		
		public PlansListView()
		{
			// Named elements exist only after InitializeComponent, so the palette, scale headers
			// and gantt events are set up after it.
			InitializeComponent();
			InitializeTelerikSettings();
			GanttGridHelper.InitCustomTimeScaleHeaders(fxGantt, false);
			
			_headerMouseLeftButtonUpEventHandler = HeaderMouseLeftButtonUp;
			_headerMouseLeftButtonDownEventHandler = HeaderMouseLeftButtonDown;
			_headerMouseMoveEventHandler = OnHeaderMouseMouseMove;

			// Each gantt event is removed before it is added, so the page holds one subscription
			// per event.
			fxGantt.TemplateApplied -= OnFxGanttOnTemplateApplied;
			fxGantt.TemplateApplied += OnFxGanttOnTemplateApplied;
			
			fxGantt.FlexyTableCreated -= OnFxGanttOnFlexyTableCreated;
			fxGantt.FlexyTableCreated += OnFxGanttOnFlexyTableCreated;

			// Chart virtualization and syncing of row backgrounds between table and chart are
			// switched on, and the page is tied to a topic of the help file.
			fxGantt.UseChartVirtualization = true;
			fxGantt.SyncRowBackgrounds = true;
			SetValue(HelpProvider.FilenameProperty, "SYRELINHelp.chm");
			SetValue(HelpProvider.TopicIdProperty, 1);
		}

		private void OnFxGanttOnTemplateApplied(object s, EventArgs e)
		{
			// Gives the table (grid column 0) and the chart (grid column 2) equal 50-star shares
			// of the top grid; RestoreUiSettings later replaces these with saved sizes. Special
			// lines are cleared first, so a re-applied template still shows a single today marker.
			FlexyGantt fxg = (FlexyGantt) s;
			fxg.TopGridContainer.ColumnDefinitions[0].Width = new GridLength(50, GridUnitType.Star);
			fxg.TopGridContainer.ColumnDefinitions[2].Width = new GridLength(50, GridUnitType.Star);
			
			fxg.SpecialLineInfos.Clear();
			fxg.SpecialLineInfos.Add(GetTodayLine());
		}

		private void OnFxGanttOnFlexyTableCreated(object s, EventArgs e)
		{
			// Row headers are hidden; only column headers are shown in the plan table.
			fxGantt.FlexyTable.HeadersVisibility = DataGridHeadersVisibility.Column;
		}
		
		public Dispatcher UiDispatcher => Dispatcher;

		/// <summary>
		/// Green vertical marker at today's date with a title and a localized tooltip.
		/// DateTime.Today is read each time the template is applied, so a new template picks up the
		/// current day.
		/// </summary>
		private static SpecialLineInfo GetTodayLine() => new SpecialLineInfo
		{
			LineDateTime = DateTime.Today,
			ToolTipText = Ru.SYRELIN.Localization.Properties.Resources.Today,
			LineBrush = new SolidColorBrush(Color.FromRgb(67, 160, 71)),
			ShowTitle = true
		};

		public PlanListViewModel ViewModel { get; private set; }

		/// <summary>
		/// DataContext must be a PlanListViewModel: the cast throws otherwise, and a null context
		/// leaves ViewModel null so the next line throws. Sort state is seeded from the saved
		/// settings before the page subscribes to the view model's UI requests.
		/// </summary>
		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ViewModel = (PlanListViewModel) DataContext;
			ViewModel.IsAscending = Data.Properties.PlanListSettings.Default.AscendingSort;
			ViewModel.SortedColumnType = (PlanListColumnType) Data.Properties.PlanListSettings.Default.SortedColumn;
			ViewModel.SortedColumnGuid = Data.Properties.PlanListSettings.Default.SortedColumnGuid;
			ViewModel.FlexyTable = fxGantt.FlexyTable;
			ViewModel.AddNewPlan += OnAddNewPlan;
			ViewModel.SettingPlan += OnSettingPlan;
			ViewModel.BeforeNeedSelectPlans += OnBeforeNeedSelectPlans;
			ViewModel.NeedSelectPlans += OnNeedSelectPlans;
			ViewModel.AllTasksReport += OnAllTasksReport;
			ViewModel.ShowSaveFileDialog += OnShowSaveFileDialog;
			ViewModel.ExportPlan += OnExportPlan;
			ViewModel.ImportPlan += OnImportPlan;
			ViewModel.GetAllColumnHeaders += OnGetAllColumnHeaders;
			ViewModel.GenerateCustomFieldEvent += OnGenerateCustomFieldEvent;
			ViewModel.RenameCustomFieldEvent += OnRenameCustomFieldEvent;
			ViewModel.RemoveCustomFieldEvent += OnRemoveCustomFieldEvent;
			ViewModel.RetypeCustomFieldEvent += OnRetypeCustomFieldEvent;
			var layoutService = ViewModel.Services.GetService<ILayoutService>();
			// Applying a layout from the layouts dialog re-reads the settings into the UI through
			// RestoreUiSettings while the global progress bar is shown, then reports success.
			ViewModel.LayoutsDialogViewModel = new LayoutsDialogViewModel(
				layoutService, LayoutType.PlanList, () =>
				{
					ShowProgressBar(Ru.SYRELIN.Localization.Properties.Resources.ApplyingLayout);
					RestoreUiSettings();
					HideProgressBar();
					return Task.FromResult(true);
				});
			ViewModel.ShowLayoutsDialog += OnShowLayoutsDialog;
			PreviewKeyDown += OnDown;
			ViewModel.LaunchResourceSchedulers += OnLaunchResourceSchedulers;
			ViewModel.OnNavigatedEvent += OnNavigatedEvent;
			ViewModel.OnScaleEvent += OnScaleEvent;

			ViewModel.ShowResourceLoadsEvent += OnShowResourceLoadsEvent;
			// _isValid starts false, so this first assignment counts as a change and calls
			// ViewModel.UpdateValidation.
			ViewModel.ValidationChecker = this;
			IsValid = true;
		}

		private void TryUnsubscribeEvents()
		{
			// Mirrors the subscriptions made in OnDataContextChanged. Without a view model there
			// is nothing to detach.
			if (ViewModel == null) return;
			ViewModel.AddNewPlan -= OnAddNewPlan;
			ViewModel.SettingPlan -= OnSettingPlan;
			ViewModel.BeforeNeedSelectPlans -= OnBeforeNeedSelectPlans;
			ViewModel.NeedSelectPlans -= OnNeedSelectPlans;
			ViewModel.AllTasksReport -= OnAllTasksReport;
			ViewModel.ShowSaveFileDialog -= OnShowSaveFileDialog;
			ViewModel.ExportPlan -= OnExportPlan;
			ViewModel.ImportPlan -= OnImportPlan;
			ViewModel.GetAllColumnHeaders -= OnGetAllColumnHeaders;
			ViewModel.GenerateCustomFieldEvent -= OnGenerateCustomFieldEvent;
			ViewModel.RenameCustomFieldEvent -= OnRenameCustomFieldEvent;
			ViewModel.RemoveCustomFieldEvent -= OnRemoveCustomFieldEvent;
			ViewModel.RetypeCustomFieldEvent -= OnRetypeCustomFieldEvent;
			ViewModel.ShowLayoutsDialog -= OnShowLayoutsDialog;
			PreviewKeyDown -= OnDown;
			ViewModel.LaunchResourceSchedulers -= OnLaunchResourceSchedulers;
			ViewModel.OnNavigatedEvent -= OnNavigatedEvent;
			ViewModel.OnScaleEvent -= OnScaleEvent;
			ViewModel.ShowResourceLoadsEvent -= OnShowResourceLoadsEvent;
		}

		private void OnShowResourceLoadsEvent(object o, EventArg<bool> flag)
		{
			// A dialog result that is not true, whether false or null, sets the flag to false for
			// the view model.
			ResourceLoadsDialog dialog = new ResourceLoadsDialog(null);
			if(!(Helper.LaunchDialog(dialog) ?? false)) flag.Data = false;
		}

		private void OnNavigatedEvent(object o, EventArg<bool> args)
		{
			// Relabels only the first PlanName column: it gets the template header in Templates
			// navigation and the plan header otherwise. Other columns keep their headers.
			if(fxGantt.FlexyTable == null) return;
			foreach (DataGridColumn column in fxGantt.FlexyTable.Columns)
			{
				if (column.GetColumnType() == PlanListColumnType.PlanName)
				{
					column.Header = ViewModel.NavigationState == PlanListNavigationState.Templates
						? Ru.SYRELIN.Localization.Properties.Resources.TemplateHeader
						: ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanHeader, Ru.SYRELIN.Localization.Properties.Resources.PlanHeaderNetwork);
					return;
				}
			}
		}

		private void OnLaunchResourceSchedulers(object o, EventArg<ResourceShedulesViewModel> args)
		{
			ResourceHierarchyShedulesDialog dialog = new ResourceHierarchyShedulesDialog(args.Data);
			// Cancelling the scheduler dialog hands null back to the view model through args.Data.
			if(!(Helper.LaunchDialog(dialog) ?? false)) args.Data = null;
		}

		private void OnDown(object s, KeyEventArgs args)
		{
			// Delete runs the delete command only when the key comes from the table itself or from
			// a cell, not from an editor inside a cell, and only if the command can execute.
			if (args.Key == Key.Delete)
			{
				if (args.OriginalSource is GanttTable || args.OriginalSource is DataGridCell)
				{
					if (ViewModel.DeleteProjectCommand.Command.CanExecute(null))
					{
						ViewModel.DeleteProjectCommand.Command.Execute(null);
					}
				}
			}
		}

		private void OnShowLayoutsDialog(object o, EventArgs args)
		{
			// Settings are saved first, so the layouts dialog works with the current table state
			// stored in PlanListSettings.
			SaveUiSettings();
			LayoutsDialog dialog = new LayoutsDialog
			{
				DataContext = ViewModel.LayoutsDialogViewModel
			};
			Helper.LaunchDialog(dialog);
		}

		private void OnRetypeCustomFieldEvent(object o, ReturnEventArgs<PlanCustomFieldViewModel> args)
		{
			RetypeCustomColumn(args.Result);
		}

		private void OnRemoveCustomFieldEvent(object o, ReturnEventArgs<PlanCustomFieldViewModel> args)
		{
			RemoveCustomColumn(args.Result);
		}

		private void OnRenameCustomFieldEvent(object o, ReturnEventArgs<PlanCustomFieldViewModel> args)
		{
			RenameCustomColumn(args.Result);
		}

		private void OnGenerateCustomFieldEvent(object o, ReturnEventArgs<PlanCustomFieldViewModel> args)
		{
			GenerateCustomColumn(args.Result);
		}

		private void OnGetAllColumnHeaders(object o, EventArg<List<string>> arg)
		{
			// Headers that are not strings come back as null entries. With no table the result is
			// null.
			arg.Data = fxGantt?.FlexyTable?.Columns.Select(x => x.Header as string).ToList();
		}

		private void OnImportPlan(object o, EventArg<string> arg)
		{
			// Offers .syrelin files and MS Project .xml files, both labelled with the template or
			// plan word for the current navigation state. A cancelled dialog yields null.
			OpenFileDialog saveFileDialog = new OpenFileDialog
			{
				DefaultExt = ".syrelin",
				Filter = string.Format("{0} SYRELIN (.syrelin)|*.syrelin|{0} MS Project (.xml)|*.xml", ViewModel.NavigationState == PlanListNavigationState.Templates ? Ru.SYRELIN.Localization.Properties.Resources.TemplateHeader : ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanHeader, Ru.SYRELIN.Localization.Properties.Resources.PlanHeaderNetwork))
			};
			arg.Data = saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
		}

		private void OnExportPlan(object o, EventArg<string> arg)
		{
			// Proposes the selected plan's name as the file name, so a plan must be selected. A
			// cancelled dialog yields null.
			SaveFileDialog saveFileDialog = new SaveFileDialog
			{
				DefaultExt = ".syrelin",
				Filter = (ViewModel.NavigationState == PlanListNavigationState.Templates ? Ru.SYRELIN.Localization.Properties.Resources.TemplateHeader : ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.PlanHeader, Ru.SYRELIN.Localization.Properties.Resources.PlanHeaderNetwork)) + " SYRELIN (.syrelin)|*.syrelin",
				FileName = ViewModel.SelectedPlan.PlanName
			};
			arg.Data = saveFileDialog.ShowDialog() == true ? saveFileDialog.FileName : null;
		}

		/// <summary>
		/// Only an explicit OK (true) counts; cancel and null both return false.
		/// </summary>
		private bool OnShowSaveFileDialog(SaveFileDialog dialog)
		{
			return dialog.ShowDialog() == true;
		}

		/// <summary>
		/// True only when the report dialog closes with a true result.
		/// </summary>
		private bool OnAllTasksReport(AllTasksReportDialog dialog)
		{
			return Helper.LaunchDialog(dialog) == true;
		}

		private void OnNeedSelectPlans(object o, EventArg<IList<ShortPlanViewModel>> args)
		{
			// Selection is deferred to the table's next LayoutUpdated, when rows for the refreshed
			// items exist. The handler detaches itself after one run.
			if (fxGantt?.FlexyTable == null) return;
			
			EventHandler flexyTableOnLayoutUpdated = null;
			flexyTableOnLayoutUpdated = (sender1, eventArgs) =>
			{
				fxGantt.FlexyTable.SelectedItems.Clear();
				// An empty request only clears the selection; the saved scroll offset is left
				// untouched.
				if (args.Data.Count == 0)
				{
					fxGantt.FlexyTable.LayoutUpdated -= flexyTableOnLayoutUpdated;
					return;
				}

				ScrollViewer scrollViewer = fxGantt.FlexyTable.FindVisualChild<ScrollViewer>();
				// Restores the scroll position saved by OnBeforeNeedSelectPlans once, then resets
				// it; -1 means no position is pending.
				if (scrollViewer != null && ganttVerticalScrollOffset >= 0)
				{
					scrollViewer.ScrollToVerticalOffset(ganttVerticalScrollOffset);
					ganttVerticalScrollOffset = -1;
				}

				// Every row whose plan is in the requested list is selected, but only the first
				// match is scrolled into view.
				bool first = false;
				foreach (FlexyNodeData item in fxGantt.FlexyTable.Items)
				{
					ShortPlanViewModel model = item.Data as ShortPlanViewModel;
					if (model != null && args.Data.Contains(model))
					{
						fxGantt.FlexyTable.SelectedItems.Add(item);
						if (!first)
						{
							fxGantt.FlexyTable.ScrollIntoView(item);
							first = true;
						}
					}
				}
				fxGantt.FlexyTable.LayoutUpdated -= flexyTableOnLayoutUpdated;
			};
			fxGantt.FlexyTable.LayoutUpdated -= flexyTableOnLayoutUpdated;
			fxGantt.FlexyTable.LayoutUpdated += flexyTableOnLayoutUpdated;
		}

		private void OnBeforeNeedSelectPlans(object o, EventArgs args)
		{
			// Records the table's vertical offset before the view model rebuilds rows, or -1 if no
			// scroll viewer is found, for OnNeedSelectPlans to restore.
			ScrollViewer scrollViewer = fxGantt.FlexyTable.FindVisualChild<ScrollViewer>();
			ganttVerticalScrollOffset = scrollViewer?.VerticalOffset ?? -1;
		}

		private void OnSettingPlan(object s, EventArg<PlanMainData> args)
		{
			// The dialog is read-only when the view model is not editable. On OK the edited
			// schedule is copied into args.Data; otherwise args.Data becomes null, which the view
			// model receives as cancellation. The using block disposes the dialog either way.
			using (PlanSettingsDialog dialog = new PlanSettingsDialog(args.Data, ViewModel.SelectedPlan, !ViewModel.IsEditable))
			{
				if(!(Helper.LaunchDialog(dialog) ?? false)) args.Data = null;
				else
				{
					args.Data.PlanSchedule = dialog.Model.PlanScheduleViewModel.GetSchedule();
				}
			}
		}

		private void OnAddNewPlan(object o, AsyncEventArg<PlanMainData> args)
		{
			// The title depends on whether the new item is a template. ResultTask is set before
			// the dialog is launched, so the view model can await the dialog's task. Afterwards
			// the main window is brought to the front.
			PlanDialog dialog = new PlanDialog(args.Data)
			{
				Title = args.Data.State == PlanState.Template ? Ru.SYRELIN.Localization.Properties.Resources.AddTemplate : ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.AddPlan, Ru.SYRELIN.Localization.Properties.Resources.AddPlanNetwork),
			};
			args.ResultTask = dialog.DialogRunningTask;
			Helper.LaunchDialog(dialog);
			User32Tool.SendWindowToFront(Process.GetCurrentProcess().MainWindowHandle);
		}

		public void InitializeTelerikSettings()
		{
			// Resources["MainColor"] must hold a Color or the cast throws. The Windows8 palette
			// gets its strong color from it and a fixed grey accent, and the ribbon ends up not
			// minimized.
			Color strong = (Color) Resources["MainColor"];
			ribbon.IsMinimized = true;
			Palette.StrongColor = strong;
			Palette.AccentColor = (Color) ColorConverter.ConvertFromString("#C9CACA");
			ribbon.IsMinimized = false;
		}

		private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Rebuilds SelectedPlans from the table selection, skipping group rows and nodes that
			// carry no ShortPlanViewModel.
			ViewModel.SelectedPlans.Clear();
			foreach (object item in fxGantt.FlexyTable.SelectedItems)
			{
				ShortPlanViewModel model = ((FlexyNodeData) item).Data as ShortPlanViewModel;
				if (model != null && !model.IsGroup)
				{
					ViewModel.SelectedPlans.Add(model);
				}
			}
			
			// The chat control is set up again for the new selection.
			TaskChatControl.SetupUi(false);
		}

		private void EditProjectClick(object sender, RoutedEventArgs e)
		{
			// Clicks while focus sits on a RepeatButton or a CalendarButton do not open the plan.
			// Otherwise any pending edit is committed and validated before the open command runs.
			if (Keyboard.FocusedElement is RepeatButton || Keyboard.FocusedElement is CalendarButton)
			{
				return;
			}
			EndEditPlansTable();
			if (ViewModel.OpenCommand.Command.CanExecute(null))
			{
				ViewModel.OpenCommand.Command.Execute(null);
			}
		}

		#region Menu Event Handlers

#pragma warning disable IDE0060 // Remove unused parameter
		/// <summary>
		/// Выбор не более одной опции в MenuItem
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuClick(object sender, RoutedEventArgs e)
		{
			// Dispatches to the typed overload; senders of other types are ignored.
			if (sender is RadMenuItem)
			{
				MenuClick((RadMenuItem) sender, e);
			}
			else if(sender is MenuItem) MenuClick((MenuItem)sender, e);
		}
#pragma warning restore IDE0060 // Remove unused parameter

		/// <summary>
		/// Keeps sibling items radio-like. After a click that leaves the item checked, every other
		/// child of its parent panel is unchecked; a click that unchecked it checks it again, so
		/// one item stays checked. Every child of that panel must be a MenuItem or the foreach cast
		/// throws.
		/// </summary>
		private void MenuClick(MenuItem clickedItem, RoutedEventArgs e)
		{
			if (clickedItem.IsChecked)
			{
				foreach (MenuItem item in ((Panel) VisualTreeHelper.GetParent(clickedItem)).Children)
				{
					if (item != clickedItem)
					{
						item.IsChecked = false;
					}
				}
			}
			else
			{
				clickedItem.IsChecked = true;
			}
		}

		/// <summary>
		/// Same radio rule for RadMenuItems in a StackPanel. It also mirrors the checked state into
		/// each item's StateViewModel: true for the clicked item, false for the others.
		/// </summary>
		private void MenuClick(RadMenuItem clickedItem, RoutedEventArgs e)
		{
			if (clickedItem.IsChecked)
			{
				foreach (RadMenuItem item in ((StackPanel) VisualTreeHelper.GetParent(clickedItem)).Children)
				{
					if (item != clickedItem)
					{
						item.IsChecked = false;
						if (item.DataContext is StateViewModel model)
						{
							model.State = false;
						}
					}
					else
					{
						if (clickedItem.DataContext is StateViewModel model)
						{
							model.State = true;
						}
					}
				}
			}
			else
			{
				clickedItem.IsChecked = true;
				if (clickedItem.DataContext is StateViewModel model)
				{
					model.State = true;
				}
			}
		}

		#endregion

		private void FxGantt_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Binds the scale control to the gantt and applies the saved scale. The page stops
			// reporting busy once the gantt has loaded.
			ScaleControl.Gantt = (FlexyGantt) sender;
			ScaleControl.ScaleValue = Data.Properties.PlanListSettings.Default.GanttChartScale;
			ViewModel.IsBusy = false;
		}

		private void UpdateColumnHeaders(object sender, EventArgs eventArgs)
		{
			// Runs on every LayoutUpdated of the table. It detaches the mouse handlers from all
			// tracked headers, then finds the header of each column index again and re-attaches
			// them. Handlers are added with handledEventsToo true, so they still fire when the
			// header handles the mouse event itself.
			if (_columnHeaders == null) return;
			foreach (var header in _columnHeaders.Values)
			{
				header.RemoveHandler(MouseLeftButtonUpEvent, _headerMouseLeftButtonUpEventHandler);
				header.RemoveHandler(MouseLeftButtonDownEvent, _headerMouseLeftButtonDownEventHandler);
				header.RemoveHandler(MouseMoveEvent, _headerMouseMoveEventHandler);
			}
			_columnHeaders.Clear();
			for (int index = 0; index < fxGantt.FlexyTable.Columns.Count; index++)
			{
				DataGridColumnHeader columnHeader = GanttGridHelper.GetColumnHeader(index, fxGantt.FlexyTable);
				if (columnHeader != null)
				{
					// Unloaded is removed and then added, so a header met again in later layout
					// passes keeps a single subscription.
					columnHeader.Unloaded -= OnColumnHeaderUnloaded;
					columnHeader.Unloaded += OnColumnHeaderUnloaded;

					// A header already mapped under another index is not attached twice. Once
					// Dispose has set the handler fields to null, no header is attached.
					if (!_columnHeaders.ContainsValue(columnHeader) && _headerMouseLeftButtonDownEventHandler != null)
					{
						columnHeader.AddHandler(MouseLeftButtonDownEvent, _headerMouseLeftButtonDownEventHandler, true);
						columnHeader.AddHandler(MouseLeftButtonUpEvent, _headerMouseLeftButtonUpEventHandler, true);
						columnHeader.AddHandler(MouseMoveEvent, _headerMouseMoveEventHandler, true);
						_columnHeaders.Add(index, columnHeader);
					}
				}
			}
		}

		private void OnColumnHeaderUnloaded(object sender, RoutedEventArgs e)
		{
			// Detaches an unloaded header and drops every index entry that points at it. ToList
			// copies the matches so the dictionary can change during the loop.
			if (!(sender is DataGridColumnHeader columnHeader)) return;
			foreach (var item in _columnHeaders.Where(item => Equals(item.Value, columnHeader)).ToList())
			{
				columnHeader.RemoveHandler(MouseLeftButtonUpEvent, _headerMouseLeftButtonUpEventHandler);
				columnHeader.RemoveHandler(MouseLeftButtonDownEvent, _headerMouseLeftButtonDownEventHandler);
				columnHeader.RemoveHandler(MouseMoveEvent, _headerMouseMoveEventHandler);
				_columnHeaders.Remove(item.Key);
			}
		}

		private void UpdateFlexyGanttWidth()
		{
			// Nullable Max and Min skip plans without dates and return null if no plan has one, in
			// which case the width is left unchanged.
			DateTime? maxBaseEndTime = PlanListViewModel.ActualPlans.Max(p => p.BaseEndTime);
			DateTime? minBaseStartTime = PlanListViewModel.ActualPlans.Min(p => p.BaseStartTime);
			if (!maxBaseEndTime.HasValue || !minBaseStartTime.HasValue)
			{
				return;
			}
			// Adding 10 days and subtracting a 10-day TimeSpan cancel out, so the span is the
			// latest end minus the earliest start, in days. Example: 90 days at a base unit width
			// of 20 gives 1800. A result below the current view width is ignored, and anything
			// above 12000 is capped at 12000.
			double totalTimeSpan = (maxBaseEndTime.Value.AddDays(10) - minBaseStartTime.Value - new TimeSpan(10, 0, 0, 0)).TotalDays;
			double calculatedWidth = fxGantt.BaseTimeUnitWidth * totalTimeSpan;
			if (calculatedWidth < fxGantt.GanttChart.ViewWidth)
			{
				return;
			}
			if (calculatedWidth > 12000)
			{
				calculatedWidth = 12000;
			}
			
			fxGantt.SetChartViewWidthOnly(calculatedWidth);
		}

		private void PlansListView_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Re-subscribes to plugin unload so settings are saved when a plugin unloads. Removing
			// before adding keeps one subscription across repeated loads.
			var dataBaseService = ViewModel?.Services.GetService<IDataBaseService>();
			if (dataBaseService != null)
			{
				dataBaseService.PluginUnload -= OnPluginUnloaded;
				dataBaseService.PluginUnload += OnPluginUnloaded;
			}

			InitializeTelerikSettings();
			// Selection is rebuilt from the table, so selected plans left from before are dropped
			// when the page loads.
			ViewModel.SelectedPlans.Clear();
		}

		private void PlansListView_OnUnloaded(object sender, RoutedEventArgs e)
		{
			// Saves settings, then makes every column visible and stops header tracking. The next
			// FxTable_OnLoaded therefore starts from a fully visible set before it applies default
			// and saved visibility.
			SaveUiSettings();
			ribbon.IsMinimized = false;
			foreach (var header in _columnHeaders.Values)
			{
				header.RemoveHandler(MouseLeftButtonUpEvent, _headerMouseLeftButtonUpEventHandler);
				header.RemoveHandler(MouseLeftButtonDownEvent, _headerMouseLeftButtonDownEventHandler);
				header.RemoveHandler(MouseMoveEvent, _headerMouseMoveEventHandler);
			}

			foreach (DataGridColumn column in fxGantt.FlexyTable.Columns)
			{
				column.Visibility = Visibility.Visible;
			}

			fxGantt.FlexyTable.LayoutUpdated -= UpdateColumnHeaders;
			
			var dataBaseService = ViewModel?.Services.GetService<IDataBaseService>();
			if (dataBaseService != null)
			{
				dataBaseService.PluginUnload -= OnPluginUnloaded;
			}
		}

		public void OnParentWindowClosing()
		{
			SaveUiSettings();
		}

		/// <summary>
		/// Runs before the default snapshot in FxTable_OnLoaded, so the defaults record these
		/// columns as collapsed.
		/// </summary>
		private void HideCollapsedByDefaultColumns()
		{
			foreach (DataGridColumn column in fxGantt.FlexyTable.Columns)
			{
				PlanListColumnType type = column.GetColumnType();

				if (CollapsedByDefaultColumnTypes.Contains(type))
				{
					column.Visibility = Visibility.Collapsed;
				}
			}
		}

		private void SaveDefaultUiSettings()
		{
			// Snapshots the table as it is right after load, with default-hidden columns collapsed
			// and custom columns generated, into the Default settings. Finance columns are shown
			// for the capture and collapsed again afterwards. A throwaway collection is passed for
			// column order, so no default order is stored.
			try
			{
				UpdateFinanceColumnsVisibility(Visibility.Visible);
				Data.Properties.PlanListSettings.Default.GanttColumnsWidthDefault = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttColumnsVisibilityDefault = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttCustomColumnsWidthDefault = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttCustomColumnsOrderDefault = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttCustomColumnsVisibilityDefault = new StringCollection();
				fxGantt.FlexyTable.SaveTableSettings(
					Data.Properties.PlanListSettings.Default.GanttColumnsWidthDefault,
					new StringCollection(),
					Data.Properties.PlanListSettings.Default.GanttColumnsVisibilityDefault);
				fxGantt.FlexyTable.SaveCustomFieldTableSettings(
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsWidthDefault,
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsOrderDefault,
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsVisibilityDefault);
				Data.Properties.PlanListSettings.Default.Save();
				UpdateFinanceColumnsVisibility(Visibility.Collapsed);
			}
			catch (Exception e)
			{
				// A failure is only logged, so a settings error does not stop the page from
				// loading.
				FileLogger.Log("Ошибка при сохранении настроек по умолчанию для списка планов: " + e);
			}
		}

		private void RestoreUiSettings()
		{
			try
			{
				// An open popup of the minimized ribbon is closed by un-minimizing and then
				// re-minimizing the ribbon.
				ViewModel.CloseRibbonPopup = () =>
				{
					if (ribbon.IsMinimizedPopupOpen)
					{
						ribbon.IsMinimized = false;
						ribbon.IsMinimized = true;
					}
				};

				ribbon.IsMinimized = !Data.Properties.PlanListSettings.Default.ShowRibbon;
				ViewModel.IsOptionCommandsShown = Data.Properties.PlanListSettings.Default.ShowOptionCommands;
				double tableRatio = Data.Properties.PlanListSettings.Default.GanttTableRatio;
				double chartRatio = Data.Properties.PlanListSettings.Default.GanttChartRatio;
				//если пропорции странные - то по умолчанию
				if (tableRatio == 0 || chartRatio == 0 || tableRatio / chartRatio > 250 || chartRatio / tableRatio > 250)
				{
					// Example: a saved table width of 600 and chart width of 2 gives a ratio of
					// 300, which is over 250. The table then gets half the grid's actual width in
					// pixels, and the chart gets one star.
					tableRatio = fxGantt.TopGridContainer.ActualWidth / 2;
					chartRatio = 1;
				}
				// The table column gets a fixed pixel width; the chart column is star-sized with
				// its saved width as the weight.
				fxGantt.TopGridContainer.ColumnDefinitions[0].Width = new GridLength(tableRatio, GridUnitType.Pixel);
				fxGantt.TopGridContainer.ColumnDefinitions[2].Width = new GridLength(chartRatio, GridUnitType.Star);
				// A SortedColumn of -1 means no saved sort. Sorting is applied before the column
				// settings are restored, and SortColumn sorts only when the view model has groups.
				if (Data.Properties.PlanListSettings.Default.SortedColumn != -1)
				{
					DataGridColumn column = Helper.GetColumn(Data.Properties.PlanListSettings.Default.SortedColumn, fxGantt.FlexyTable, Data.Properties.PlanListSettings.Default.SortedColumnGuid);
					ViewModel.IsAscending = Data.Properties.PlanListSettings.Default.AscendingSort;
					SortColumn(column);
				}
				// Restored visibility may show default-hidden columns again. Finance columns are
				// then collapsed and made read-only, whatever was saved for them.
				fxGantt.FlexyTable.RestoreTableSettings(
					Data.Properties.PlanListSettings.Default.GanttColumnsWidth,
					Data.Properties.PlanListSettings.Default.GanttColumnsOrder,
					Data.Properties.PlanListSettings.Default.GanttColumnsVisibility);
				fxGantt.FlexyTable.RestoreCustomFieldTableSettings(
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsWidth,
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsOrder,
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsVisibility);
				ScaleControl.ScaleValue = Data.Properties.PlanListSettings.Default.GanttChartScale;
				UpdateFinanceColumnsVisibility(Visibility.Collapsed);
				// Expansion state is applied only to expanders present in the visual tree at this
				// moment.
				LoadExpandedCondition(fxGantt.FlexyTable, Data.Properties.PlanListSettings.Default.ExpandedCondition);
				if (DataContext is PlanListViewModel viewModel)
				{
					viewModel.GroupType = (PlanListGroupType) Data.Properties.PlanListSettings.Default.GroupedType;
				}

				// The chat panel starts hidden whenever settings are applied.
				ChatWindowContainer.Visibility = Visibility.Collapsed;
			}
			catch (Exception e)
			{
				// A malformed entry, such as an expansion value that bool.Parse rejects, lands
				// here. The steps after it are skipped.
				FileLogger.Log("Ошибка при загрузке пользовательских настроек списка планов: " + e);
			}
		}

		/// <summary>
		/// Временная заглушка для скрытия столбцов Финансового контура.
		/// </summary>
		private bool IsFinancialContourEnabled => false;

		private void UpdateFinanceColumnsVisibility(Visibility visibility)
		{
			// Nothing changes before the current user is loaded. The early return leaves finance
			// columns as they are only when the user can read finances and
			// IsFinancialContourEnabled is true. Otherwise each financial column gets the given
			// visibility and is read-only exactly when collapsed.
			if (!ResourceCache.CurrentUserLoaded)
			{
				return;
			}

			if (ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances
			    && IsFinancialContourEnabled)
			{
				return;
			}

			var isReadOnly = visibility == Visibility.Collapsed;

			foreach (var column in fxGantt.FlexyTable.Columns)
			{
				var type = column.GetColumnType();

				if (!FinancialContourColumnTypes.Contains(type))
				{
					continue;
				}

				column.Visibility = visibility;
				column.IsReadOnly = isReadOnly;
			}
		}

		private void SaveUiSettings()
		{
			try
			{
				// Nothing is saved before a user is loaded. Finance columns are made visible for
				// the capture so their widths and visibility are recorded, then collapsed again
				// after Save.
				if (!ResourceCache.CurrentUserLoaded)
				{
					return;
				}

				UpdateFinanceColumnsVisibility(Visibility.Visible);
				Data.Properties.PlanListSettings.Default.ShowRibbon = !ribbon.IsMinimized;
				Data.Properties.PlanListSettings.Default.ShowOptionCommands = ViewModel.IsOptionCommandsShown;
				// The actual pixel widths of the table and chart columns are stored as the ratio
				// pair that RestoreUiSettings checks.
				Data.Properties.PlanListSettings.Default.GanttTableRatio = fxGantt.TopGridContainer.ColumnDefinitions[0].ActualWidth;
				Data.Properties.PlanListSettings.Default.GanttChartRatio = fxGantt.TopGridContainer.ColumnDefinitions[2].ActualWidth;
				Data.Properties.PlanListSettings.Default.SortedColumn = (int) ViewModel.SortedColumnType;
				Data.Properties.PlanListSettings.Default.AscendingSort = ViewModel.IsAscending;
				Data.Properties.PlanListSettings.Default.SortedColumnGuid = ViewModel.SortedColumnGuid;
				// Fresh collections replace the stored ones, so the Save calls below fill empty
				// lists.
				Data.Properties.PlanListSettings.Default.GanttColumnsWidth = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttColumnsOrder = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttColumnsVisibility = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttCustomColumnsWidth = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttCustomColumnsOrder = new StringCollection();
				Data.Properties.PlanListSettings.Default.GanttCustomColumnsVisibility = new StringCollection();
				fxGantt.FlexyTable.SaveTableSettings(
					Data.Properties.PlanListSettings.Default.GanttColumnsWidth,
					Data.Properties.PlanListSettings.Default.GanttColumnsOrder,
					Data.Properties.PlanListSettings.Default.GanttColumnsVisibility);
				fxGantt.FlexyTable.SaveCustomFieldTableSettings(
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsWidth,
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsOrder,
					Data.Properties.PlanListSettings.Default.GanttCustomColumnsVisibility);
				// Expansion state is stored as one text☺bool entry for each visible expander.
				Data.Properties.PlanListSettings.Default.ExpandedCondition = GetExpandedCondition(fxGantt.FlexyTable);
				if (DataContext is PlanListViewModel viewModel)
				{
					Data.Properties.PlanListSettings.Default.GroupedType = (int) viewModel.GroupType;
				}

				Data.Properties.PlanListSettings.Default.GanttChartScale = ScaleControl.ScaleValue;
				Data.Properties.PlanListSettings.Default.Save();
				UpdateFinanceColumnsVisibility(Visibility.Collapsed);
			}
			catch (Exception e)
			{
				FileLogger.Log("Ошибка при сохранении пользовательских настроек списка планов: " + e);
			}
		}

		private void LoadExpandedCondition(GanttTableBase table, StringCollection conditionStrings)
		{
			// Parses entries such as Group☺True into a dictionary keyed by the text. Entries
			// without the separator are skipped, a repeated text keeps its last value, and a value
			// that bool.Parse rejects throws to the caller.
			if (conditionStrings == null)
			{
				return;
			}
			Dictionary<string, bool> dict = new Dictionary<string, bool>();
			foreach (var elements in conditionStrings)
			{
				if (elements.Contains("☺"))
				{
					string[] keyValue = elements.Split('☺');
					dict[keyValue[0]] = bool.Parse(keyValue[1]);
				}
			}

			SetExpanded(table, dict);
		}

		private void SetExpanded(GanttTableBase table, Dictionary<string, bool> dict)
		{
			// An empty dictionary changes nothing. Otherwise each visible expander whose parent
			// control text is in the dictionary gets the saved state, and a failed lookup, such as
			// a text that was not saved, leaves that expander expanded.
			if (dict.Count == 0)
			{
				return;
			}

			foreach (ExpanderCue element in table.ChildrenOfType<ExpanderCue>())
			{
				if (element.Visibility != Visibility.Collapsed)
				{
					// ReSharper disable once InconsistentNaming
					ExpandablePlanControl _this = element.ParentOfType<ExpandablePlanControl>();
					try
					{
						element.IsExpanded = dict[_this.Text];
					}
					catch (Exception)
					{
						element.IsExpanded = true;
					}
				}
			}
		}

		private StringCollection GetExpandedCondition(GanttTableBase table)
		{
			// Convert.ToString writes True or False, which bool.Parse in LoadExpandedCondition
			// reads back. Expanders whose parents share a text produce duplicate keys, and the
			// last one wins on load.
			StringCollection strings = new StringCollection();
			foreach (ExpanderCue element in table.ChildrenOfType<ExpanderCue>())
			{
				if (element.Visibility != Visibility.Collapsed)
				{
					var dependencyObject = element.ParentOfType<ExpandablePlanControl>();
					strings.Add( dependencyObject.Text + "☺" + Convert.ToString(element.IsExpanded));
				}
			}
			return strings;
		}

		#region Drag Events
		private void HeaderMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Only a single click starts tracking; double clicks are ignored.
			if (e.ClickCount != 1)
			{
				return;
			}
			_dragStartPoint = e.GetPosition(e.Source as FrameworkElement);
			_isMouseDown = true;
		}

		private void OnHeaderMouseMouseMove(object sender, MouseEventArgs e)
		{
			// Once movement passes the drag threshold, the press stops counting.
			if (_isMouseDown && IsDragGesture(e.GetPosition(e.Source as FrameworkElement)))
			{
				_isMouseDown = false;
			}
		}

		/// <summary>
		/// A drag is movement from the press point beyond the system minimum drag distance on
		/// either axis.
		/// </summary>
		private bool IsDragGesture(Point point)
		{
			double hDelta = Math.Abs(point.X - _dragStartPoint.X);
			double vDelta = Math.Abs(point.Y - _dragStartPoint.Y);

			bool isHorizontalDrag = hDelta > SystemParameters.MinimumHorizontalDragDistance;
			bool isVerticalDrag = vDelta > SystemParameters.MinimumVerticalDragDistance;

			return isHorizontalDrag || isVerticalDrag;
		}

		private void HeaderMouseLeftButtonUp(object sender, MouseButtonEventArgs e) { }
		#endregion

		/// <summary>
		/// Both overloads sort only when the view model has groups. They store the column's type
		/// and guid and let the view model sort.
		/// </summary>
		private void SortColumn(DataGridColumnHeader columnHeader)
		{
			if (ViewModel.Groups.Any())
			{
				ViewModel.SortedColumnType = columnHeader.Column.GetColumnType();
				ViewModel.SortedColumnGuid = columnHeader.Column.GetColumnGuid();
				ViewModel.Sort();
			}
		}

		private void SortColumn(DataGridColumn column)
		{
			if (ViewModel.Groups.Any())
			{
				ViewModel.SortedColumnType = column.GetColumnType();
				ViewModel.SortedColumnGuid = column.GetColumnGuid();
				ViewModel.Sort();
			}
		}
		
		#region Dispose

		private void OnPluginUnloaded()
		{
			SaveUiSettings();
		}

		/// <summary>
		/// Progress bar calls do nothing when there is no view model or no progress bar service.
		/// </summary>
		public void ShowProgressBar(string caption = null)
		{
			ViewModel?.Services.GetService<IGlobalProgressBarService>()?.Start(caption);
		}

		public void HideProgressBar()
		{
			ViewModel?.Services.GetService<IGlobalProgressBarService>()?.Stop();
		}

		/// <summary>
		/// Yes/No question box; only Yes returns true.
		/// </summary>
		private bool ConfirmAction(string title, string message)
		{
			return MessageBox.Show(string.Format(message), string.Format(title),
				       MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
		}
		#endregion

		#region Valid

		/// <summary>
		/// Vertical scroll offset saved before plans are reselected; -1 means none is pending.
		/// </summary>
		private double ganttVerticalScrollOffset = -1;
		private bool _isValid;

		public bool IsValid
		{
			get { return _isValid; }
			// Acts only on a change. Becoming invalid scrolls the last edited cell into view, and
			// either change tells the view model to refresh its validation.
			private set
			{
				if (_isValid != value)
				{
					_isValid = value;
					if (!IsValid)
					{
						BringInvalidCellInToView();
					}
					ViewModel.UpdateValidation();
				}
			}
		}

		/// <summary>
		/// Both permissions are read from the current user's cache on every access.
		/// </summary>
		public bool CanReadFinance => ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanReadFinances;

		public bool CanEditFinance => ResourceCache.CurrentUserInfo.GetPermission<FinancePermission>().CanEditFinances;

		private void OnFlexyTableCurrentCellChanged(object sender, EventArgs e)
		{
			// Commits the previous cell's edit first. It then starts editing at once if the new
			// column allows editing by click and the click was not a right click, and adjusts the
			// margins of the new cell.
			EndEditPlansTable();
			if (CanEditCellByMouseClick())
			{
				fxGantt.FlexyTable.BeginEdit();
			}

			DataGridCellContentChangeMargin(fxGantt.FlexyTable.CurrentCell);
		}

		private void OnDataGridCellPreviewKeyDown(object sender, KeyEventArgs e)
		{
			// Keys that should start editing begin the edit. The stored editing element is
			// prepared by the helper at most once per edit session.
			if (Helper.NeedEditByKeyPressed(e.Key))
			{
				fxGantt.FlexyTable.BeginEdit();
				if (!_editingCellWasPrepared && _currentEditingElement != null)
				{
					Helper.OnPreparingCellForEdit(_currentEditingElement);
					_editingCellWasPrepared = true;
				}
			}
		}

		private void OnFlexyTablePrepareForEdit(object sender, DataGridPreparingCellForEditEventArgs e)
		{
			// Stores the editing element for the key-press path. The helper prepares it here only
			// when the column is editable for this plan.
			_currentEditingElement = e.EditingElement;

			DataGridColumn currentColumn = fxGantt.FlexyTable.CurrentColumn;
			if (currentColumn == null)
			{
				return;
			}

			PlanListColumnType propertyType = currentColumn.GetColumnType();
			ShortPlanViewModel shortPlanViewModel = ((FlexyNodeData) e.Row.Item).Data as
				ShortPlanViewModel;
			if (shortPlanViewModel == null)
			{
				return;
			}

			if (ColumnIsEditable(propertyType, shortPlanViewModel))
			{
				Helper.OnPreparingCellForEdit(_currentEditingElement);
			}
		}

		private void OnFlexyTableBeginEdit(object sender, DataGridBeginningEditEventArgs e)
		{
			// Editing is cancelled for rows without a plan, for plans whose attributes cannot be
			// edited, when there is no current column, and when the column is not editable for
			// this plan.
			ShortPlanViewModel shortPlanViewModel = ((FlexyNodeData) e.Row.Item).Data as
				ShortPlanViewModel;
			if (shortPlanViewModel == null)
			{
				e.Cancel = true;
				return;
			}
			if (!shortPlanViewModel.CanEditAttributes)
			{
				e.Cancel = true;
				return;
			}

			DataGridColumn currentColumn = fxGantt.FlexyTable.CurrentColumn;
			if (currentColumn == null)
			{
				e.Cancel = true;
				return;
			}

			PlanListColumnType propertyType = currentColumn.GetColumnType();

			if (!ColumnIsEditable(propertyType, shortPlanViewModel))
			{
				e.Cancel = true;
			}
		}

		private bool ColumnIsEditable(PlanListColumnType propertyType, ShortPlanViewModel shortPlan)
		{
			// Each editable column type is blocked while the plan is busy on that field.
			// PlannedCost also needs finance edit permission, and CustomFields are always editable
			// here.
			return
				(propertyType == PlanListColumnType.PlanName && !shortPlan.IsBusyPlanName) ||
				(propertyType == PlanListColumnType.Priority && !shortPlan.IsBusyPriority) ||
				(propertyType == PlanListColumnType.BaseStartTime && !shortPlan.IsBusyBaseStartTime) ||
				(propertyType == PlanListColumnType.BaseEndTime && !shortPlan.IsBusyBaseEndTime) ||
				(propertyType == PlanListColumnType.PlannedCost && !shortPlan.IsBusyPlannedCost && CanEditFinance) ||
				(propertyType == PlanListColumnType.BaseEffort && !shortPlan.IsBusyBaseEffort) ||
				(propertyType == PlanListColumnType.Project && !shortPlan.IsBusyProject) ||
				(propertyType == PlanListColumnType.Author && !shortPlan.IsBusyInitiator) ||
				(propertyType == PlanListColumnType.Responsible && !shortPlan.IsBusyResponsible) ||
				(propertyType == PlanListColumnType.DurationPlaned && !shortPlan.IsBusyDurationPlanned) ||
				propertyType == PlanListColumnType.CustomFields;
		}

		bool _editingCellWasPrepared;
		bool _rightMouseWasClicked;

		private DataGridCellEditEndingEventArgs _lastEditedElementInfo;

		private void OnFlexyTableEndEditing(object sender, DataGridCellEditEndingEventArgs e)
		{
			// Keeps the last ended edit for validation and scrolling, and resets the per-edit
			// flags.
			_lastEditedElementInfo = e;
			_rightMouseWasClicked = false;
			_editingCellWasPrepared = false;
			_currentEditingElement = null;
		}
		

		private void EndEditPlansTable()
		{
			// Commits the whole row. Validation runs only once some cell edit has ended.
			fxGantt.FlexyTable.CommitEdit(DataGridEditingUnit.Row, true);
			if (_lastEditedElementInfo == null)
			{
				return;
			}

			UpdateTableValidationState();
		}

		private void UpdateTableValidationState()
		{
			// The validity of the whole table decides IsValid, and each outcome is traced.
			if (SYRELIN.WpfTools.ControlHelper.IsValid(fxGantt.FlexyTable))
			{
				IsValid = true;
				Trace.TraceInformation("EndEditPlansTable: IsValid == TRUE");
			}
			else
			{
				Trace.TraceInformation("EndEditPlansTable: IsValid == FALSE");
				IsValid = false;
			}
		}

		private void FxTableOnLostKeyboard(object sender, KeyboardFocusChangedEventArgs e)
		{
		}

		private bool CanEditCellByMouseClick()
		{
			// A right click does not start editing here. PlanName and BaseEffort pass
			// ColumnIsEditable but are not opened by a click, and PlannedCost opens only with
			// finance edit permission. A column of type None, or a type not listed, throws.
			if (_rightMouseWasClicked)
			{
				return false;
			}

			DataGridColumn currentColumn = fxGantt.FlexyTable.CurrentColumn;
			if (currentColumn == null)
			{
				return false;
			}
			switch (currentColumn.GetColumnType())
			{
				case PlanListColumnType.PlannedCost:
					return CanEditFinance;

				case PlanListColumnType.Priority:
				case PlanListColumnType.BaseStartTime:
				case PlanListColumnType.BaseEndTime:
                case PlanListColumnType.DurationPlaned:
				case PlanListColumnType.Project:
				case PlanListColumnType.Author:
				case PlanListColumnType.Responsible:
				case PlanListColumnType.CustomFields:
					return true;

				case PlanListColumnType.PlanName:
				case PlanListColumnType.TasksStartTime:
				case PlanListColumnType.TasksEndTime:
				case PlanListColumnType.TasksDuration:
				case PlanListColumnType.ComplitePercent:
				case PlanListColumnType.ProjectRealStartTime:
				case PlanListColumnType.ProjectRealEndTime:
				case PlanListColumnType.PaidCost:
				case PlanListColumnType.BaseEffort:
				case PlanListColumnType.Budget:
				case PlanListColumnType.PlannedValue:
				case PlanListColumnType.ActualCost:
				case PlanListColumnType.EarnedValue:
				case PlanListColumnType.CostVariance:
				case PlanListColumnType.CostPerformance:
				case PlanListColumnType.ScheduleVariance:
				case PlanListColumnType.SchedulePerformanceIndex:
				case PlanListColumnType.Icon:
					return false;

				case PlanListColumnType.None:
					throw new InvalidOperationException(ResourceHelper.PlanToProject(Ru.SYRELIN.Localization.Properties.Resources.InvalidOperationExceptionNoneColumnType, Ru.SYRELIN.Localization.Properties.Resources.InvalidOperationExceptionNoneColumnTypeNetwork));
				default:
					throw new InvalidEnumArgumentException("ColumnType", -1, typeof(PlanListColumnType));
			}
		}

		private void BringInvalidCellInToView()
		{
			// Scrolls to the row index and column of the last ended edit; nothing happens before
			// the first edit.
			if (_lastEditedElementInfo == null)
			{
				return;
			}

			fxGantt.FlexyTable.ScrollIntoView(fxGantt.FlexyTable.Items[_lastEditedElementInfo.Row.GetIndex()], _lastEditedElementInfo.Column);
		}

		private void OnDataGridCellKeyUp(object sender, KeyEventArgs e)
		{
			// Enter re-checks the table's validation state.
			if (e.Key == Key.Return)
			{
				UpdateTableValidationState();
			}
		}

		private void OnPreviewCellMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Remembered so that CanEditCellByMouseClick does not begin an edit on a right click.
			_rightMouseWasClicked = e.RightButton == MouseButtonState.Pressed;
		}
		
		#endregion

		private void ResourceComboBox_OnDropDownOpened(object sender, EventArgs e)
		{
			if (sender is ExtendedComboBox cb)
			{
				// The resource picker's grid layout is applied on open and written back to the
				// settings object on close. It reaches disk later, when SaveUiSettings calls Save.
				cb.ApplySettings(GridViewSettings.Deserialize(Data.Properties.PlanListSettings.Default.ResourceComboBoxSettings));
			}
		}

		private void ResourceComboBox_OnDropDownClosed(object sender, EventArgs e)
		{
			if (sender is ExtendedComboBox cb)
			{
				Data.Properties.PlanListSettings.Default.ResourceComboBoxSettings = GridViewSettings.Serialize(cb.Settings());
			}
		}

		private void InitiatorComboBox_OnDropDownOpened(object sender, EventArgs e)
		{
			if (sender is ExtendedComboBox cb)
			{
				// Same persistence for the initiator picker, under its own setting.
				cb.ApplySettings(GridViewSettings.Deserialize(Data.Properties.PlanListSettings.Default.InitiatorComboBoxSettings));
			}
		}

		private void InitiatorComboBox_OnDropDownClosed(object sender, EventArgs e)
		{
			if (sender is ExtendedComboBox cb)
			{
				Data.Properties.PlanListSettings.Default.InitiatorComboBoxSettings = GridViewSettings.Serialize(cb.Settings());
			}
		}

		private void OnPopupContextMenu(object sender, ContextMenuEventArgs e)
		{
			// Refreshes the change-state command before the context menu shows; null is passed as
			// its argument.
			ViewModel.UpdateChangePlanStateCommand(null);
		}

		/// <summary>
		/// Меняет три отступа у картинок и текста в столбцах с иконками/межстрочными интервалами.
		/// </summary>
		/// <param name="selectedCell"></param>
		private void DataGridCellContentChangeMargin(DataGridCellInfo selectedCell)
		{
			// Margins change only when there is a current column. In a PlanName cell only a
			// non-parent plan control is shifted, and text in the listed types gets top margin 0;
			// OnCellLostFocus puts back its own values.
			var currentColumn = fxGantt.FlexyTable.CurrentColumn;
			if (currentColumn != null)
			{
				var propertyType = currentColumn.GetColumnType();
				FrameworkElement content = selectedCell.Column.GetCellContent(selectedCell.Item);
				
				if (propertyType == PlanListColumnType.PlanName)
				{
					// меняет padding у картинки со звездой на выделенной ячейке
					var control = content.FindVisualChild<ExpandablePlanControl>();
					if (control?.IsParentType == false)
						control.Margin = new Thickness(-1, 1, 0, 2);
				}

				if (
					    propertyType == PlanListColumnType.PlannedCost
					    || propertyType == PlanListColumnType.BaseEffort
					    || propertyType == PlanListColumnType.Priority
					    || propertyType == PlanListColumnType.CustomFields
				)
				{
					var textBlock = content.FindVisualChild<TextBlock>();
					if (textBlock != null)
						textBlock.Margin = new Thickness(2, 0, 4, 0);
				}

			}
		}

		private void OnCellLostFocus(object sender, RoutedEventArgs e)
		{
			// Sets margins for a cell leaving focus: the PlanName control whatever its parent
			// type, and the text of the listed types with top margin 1.
			var currentColumn = fxGantt?.FlexyTable?.CurrentColumn;
			if (currentColumn == null)
				return;

			var currentCell = fxGantt.FlexyTable.CurrentCell;
			var visualElement = currentCell.Column.GetCellContent(currentCell.Item);
			var propertyType = currentColumn.GetColumnType();
			
			switch (propertyType)
			{
				case PlanListColumnType.PlanName:
					{
						var control = visualElement.FindVisualChild<ExpandablePlanControl>();
						if (control != null)
							control.Margin = new Thickness(0, 2, 0, 2);
						break;
					}
				case PlanListColumnType.PlannedCost:
				case PlanListColumnType.BaseEffort:
				case PlanListColumnType.Priority:
				case PlanListColumnType.CustomFields:
					{
						var textBlock = visualElement.FindVisualChild<TextBlock>();
						if (textBlock != null)
							textBlock.Margin = new Thickness(2, 1, 4, 0);
						break;
					}
			}
		}

		public void ScaleGantt(DateTime startTime, DateTime endTime)
		{
			// Fits the given date range into the visible chart, passing 1.2 to the gantt's fitting
			// method.
			fxGantt.ScaleToFitDatesOnVisibleView(startTime, endTime, 1.2);
		}

		/// <summary>
		/// Масштабирует диаграмму по срокам показанных планов.
		/// </summary>
		private void OnScaleEvent(object sender, EventArgs args)
		{
			// Uses filtered plans that have both baseline dates; with none the scale is left
			// alone. The range runs from the earliest start to the latest end.
			var plans = ViewModel.FiltredProjects?.Where(plan => plan.BaseStartTime.HasValue && plan.BaseEndTime.HasValue).ToList();
			if (plans == null || plans.Count == 0)
				return;
			ScaleGantt(plans.Min(plan => plan.BaseStartTime.Value), plans.Max(plan => plan.BaseEndTime.Value));
		}

		#region Text Filters

		private void TextColumnClick(object sender, RoutedEventArgs e)
		{
			// Reacts only to the header's toggle button. Without a header, the column type
			// defaults to PlanName and the guid to an empty Guid.
			if (e.OriginalSource is ToggleButton button)
			{
				DataGridColumnHeader senderHeader = sender as DataGridColumnHeader;
				Guid senderColumnGuid = default(Guid);
				PlanListColumnType senderColumnType = PlanListColumnType.PlanName;
				
				if (senderHeader != null)
				{
					senderColumnType = senderHeader.Column.GetColumnType();
					senderColumnGuid = senderHeader.Column.GetColumnGuid();
				}

				// After filtering, the header icon shows whether a filter text is active. A
				// previously filtered column with another guid loses its icon, and only the
				// current column is remembered.
				async void FilterTextChanged(string filterText)
				{
					await ViewModel.FilterPlansAsync(senderColumnType, filterText, senderColumnGuid);

					var isFiltered = !string.IsNullOrWhiteSpace(ViewModel.NameFilterState);
					SetFilterIcon(senderHeader, isFiltered);

					if (_lastFilteredColumn != null && _lastFilteredColumn.Column.GetColumnGuid() != senderColumnGuid)
					{
						SetFilterIcon(_lastFilteredColumn, false);
					}

					_lastFilteredColumn = isFiltered ? senderHeader : null;
				}

				// Closing after a sort choice applies the chosen direction and sorts by this
				// header.
				void CloseHandler(object s, EventArgs e1)
				{
					TextHeaderPopup popup = (TextHeaderPopup) s;
					if (popup.IsClick)
					{
						ViewModel.IsAscending = popup.IsAscending;
						DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;
						SortColumn(columnHeader);
					}
				}

				Visibility searchVisibility = Visibility.Visible;
				// PlanName popups hide the search box.
				if (senderColumnType == PlanListColumnType.PlanName)
					searchVisibility = Visibility.Collapsed;

				Popup MenuFunc()
				{
					return new TextHeaderPopup
					{
						FilterTextChanged = FilterTextChanged,
						SearchVisibility = searchVisibility
					};
				}
				
				Func<Popup> popupMenu = MenuFunc;
				
				// When this column already holds the active filter, the popup opens with the
				// current filter text.
				if (senderColumnGuid == ViewModel.FilterColumnGuid)
				{
					Popup MenuFunc2()
					{
						return new TextHeaderPopup(ViewModel.NameFilterState)
						{
							FilterTextChanged = FilterTextChanged,
							SearchVisibility = searchVisibility
						};
					}

					popupMenu = MenuFunc2;
				}

				OnFilterCall(button, popupMenu, CloseHandler);
			}
		}

		private void SetFilterIcon(DataGridColumnHeader column, bool isFiltered)
		{
			// The header needs both the plain icon and the filtered icon; if either is missing
			// nothing changes.
			Path noFilterIcon = column?.FindVisualChild<Path>();
			DpiImage filterIcon = column?.FindVisualChild<DpiImage>();
			
			if(noFilterIcon == null || filterIcon == null) return;
			
			if (isFiltered)
			{
				noFilterIcon.Visibility = Visibility.Collapsed;
				filterIcon.Visibility = Visibility.Visible;
			}
			else
			{
				noFilterIcon.Visibility = Visibility.Visible;
				filterIcon.Visibility = Visibility.Collapsed;
			}
		}
		#endregion

		#region Date Filters

		private void DateColumnClick(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is ToggleButton button)
			{
				// Date and number popups only offer sorting; they get no filter callback here.
				EventHandler closeHandler = (s, e1) =>
				{
					DateHeaderPopup popup = (DateHeaderPopup) s;
					if (popup.IsClick)
					{
						ViewModel.IsAscending = popup.IsAscending;
						DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;
						SortColumn(columnHeader);
					}
				};
				Func<Popup> popupMenu = () => new DateHeaderPopup();

				OnFilterCall(button, popupMenu, closeHandler);
			}
		}

		#endregion
		#region Number Filters

		private void NumColumnClick(object sender, RoutedEventArgs e)
		{
			if (e.OriginalSource is ToggleButton button)
			{
				EventHandler closeHandler = (s, e1) =>
				{
					NumHeaderPopup popup = (NumHeaderPopup) s;
					if (popup.IsClick)
					{
						ViewModel.IsAscending = popup.IsAscending;
						DataGridColumnHeader columnHeader = sender as DataGridColumnHeader;
						SortColumn(columnHeader);
					}
				};
				Func<Popup> popupMenu = () => new NumHeaderPopup();

				OnFilterCall(button, popupMenu, closeHandler);
			}
		}

		#endregion

		#region Filtering calls and closing

		/// <summary>
		/// Вызывает контекстное меню с одним из чекеров
		/// </summary>
		/// <param name="button"></param>
		/// <param name="popupMenu"></param>
		/// <param name="closeHandler"></param>
		private void OnFilterCall(UIElement button, Func<Popup> popupMenu, EventHandler closeHandler)
		{
			// Closing the previous popup raises its Closed handlers, which release its toggle.
			if (_popupFilter != null)
			{
				_popupFilter.IsOpen = false;
				_popupFilter = null;
			}

			// создать новый popup в зависимости от вызванной функции
			//  generate the appropriate popup depending on the passed function
			_popupFilter = popupMenu();
			// установить кнопку на которой появится попап
			//  set the button on which a popup will be
			_popupFilter.PlacementTarget = button;
			// StaysOpen false closes the popup on a click outside it. Each handler is removed
			// before it is added, so it is attached once, and the caller's handler runs before
			// OnPopupFilterOnClosed.
			_popupFilter.StaysOpen = false;
			// добавить обработчик для Closed
			_popupFilter.Closed -= closeHandler;
			_popupFilter.Closed += closeHandler;
			// добавить обработчик для Closed
			_popupFilter.Closed -= OnPopupFilterOnClosed;
			_popupFilter.Closed += OnPopupFilterOnClosed;

			// вызвать попап
			_popupFilter.IsOpen = true;
		}

		private void OnPopupFilterOnClosed(object sender, EventArgs args)
		{
			// The header's filter toggle is released with its popup, as the resource-load headers do.
			((ToggleButton) ((Popup) sender).PlacementTarget).IsChecked = false;
			// Clearing the field means the next OnFilterCall has no popup to close.
			_popupFilter = null;
		}
		#endregion

		private void HeaderColumnClick(object sender, MouseButtonEventArgs e)
		{
			// Opens a header context menu at the mouse position for the clicked header's Tag. When
			// the sender is not a header, the Tag of the header tracked at index 0 is used, so
			// that entry must exist.
			if (_popupHeader != null)
			{
				_popupHeader.IsOpen = false;
				_popupHeader = null;
			}

			object tag = null;
			if (sender is DataGridColumnHeader)
			{
				tag = (sender as DataGridColumnHeader).Tag;
			}
			else tag = _columnHeaders[0].Tag;

			// Setting IsOpen in the initializer shows the popup as soon as it is created.
			_popupHeader = new GanttHeaderContextMenuPopup(false, true)
			{
				DataContext = tag,
				Placement = PlacementMode.MousePoint,
				StaysOpen = false,
				IsOpen = true,
				ShowCustomFieldsDialog = ViewModel.OpenCustomFieldsDialog
			};

		}

		#region CustomColumns
		private void RetypeCustomColumn(PlanCustomFieldViewModel planCustomField)
		{
			// Changing a field's type rebuilds its column. The old column is removed, a new one is
			// generated from the field, and the old visibility, display position and width are
			// copied onto it; if no column has the field's guid, nothing happens.
			DataGridColumn sourceColumn = null;
			foreach (DataGridColumn column in fxGantt.FlexyTable.Columns)
			{
				if (column.GetColumnGuid() == planCustomField.Guid)
				{
					sourceColumn = column;
					break;
				}
			}

			if (sourceColumn == null)
			{
				return;
			}
			Visibility visibility = sourceColumn.Visibility;
			int displayIndex = sourceColumn.DisplayIndex;
			DataGridLength width = sourceColumn.Width;
			fxGantt.FlexyTable.Columns.Remove(sourceColumn);
			GenerateCustomColumn(planCustomField);

			DataGridColumn targetColumn = null;
			foreach (DataGridColumn column in fxGantt.FlexyTable.Columns)
			{
				if (column.GetColumnGuid() == planCustomField.Guid)
				{
					targetColumn = column;
					break;
				}
			}

			if (targetColumn == null)
			{
				return;
			}
			targetColumn.Visibility = visibility;
			targetColumn.DisplayIndex = displayIndex;
			targetColumn.Width = width;
		}

		private void RemoveCustomColumn(PlanCustomFieldViewModel planCustomField)
		{
			// Removes the first column that has the field's guid.
			DataGridColumn column = null;
			foreach (DataGridColumn col in fxGantt.FlexyTable.Columns)
			{
				if (col.GetColumnGuid() == planCustomField.Guid)
				{
					column = col;
					break;
				}
			}
			fxGantt.FlexyTable.Columns.Remove(column);
		}

		private void RenameCustomColumn(PlanCustomFieldViewModel planCustomField)
		{
			// Renames the first column that has the field's guid.
			foreach (DataGridColumn col in fxGantt.FlexyTable.Columns)
			{
				if (col.GetColumnGuid() == planCustomField.Guid)
				{
					col.Header = planCustomField.Name;
					break;
				}
			}
		}

		private void GenerateCustomColumns()
		{
			// Existing custom columns are removed first, so without read permission the table is
			// left with none.
			RemoveAllCustomColumns();
			if(!ResourceCache.CurrentUserInfo.GetPermission<CustomFieldsPermission>().CanReadCustomFields) return;
			foreach (var entry in ViewModel.PlanCustomFields)
			{
				GenerateCustomColumn(entry);
			}
		}

		private void RemoveAllCustomColumns()
		{
			// Columns are collected first and removed afterwards, since the column collection
			// cannot change while it is enumerated.
			List<DataGridColumn> columns = new List<DataGridColumn>();
			foreach (DataGridColumn column in fxGantt.FlexyTable.Columns)
			{
				if (column.GetColumnType() == PlanListColumnType.CustomFields)
				{
					columns.Add(column);
				}
			}
			foreach (DataGridColumn column in columns)
			{
				fxGantt.FlexyTable.Columns.Remove(column);
			}
		}

		private void GenerateCustomColumn(PlanCustomFieldViewModel planCustomField)
		{
			// Cells bind through the row's CustomFieldsDictionary entry keyed by the field guid,
			// for example Data.CustomFieldsDictionary[guid].StringValue. The column is tagged with
			// its type and guid so the other lookups can find it. Types other than String and
			// Double keep the templates loaded from the dictionary unchanged.
			string dataContext = $"Data.CustomFieldsDictionary[{planCustomField.Guid}]";
			DataGridTemplateColumn column = CreateCustomColumn(planCustomField);
			column.SetColumnType(PlanListColumnType.CustomFields);
			column.SetColumnGuid(planCustomField.Guid);
			if (planCustomField.Type == CustomFieldType.String)
			{
				SetStringStyleVisualTree(column, dataContext);
			}
			else if (planCustomField.Type == CustomFieldType.Double)
			{
				SetDoubleStyleVisualTree(column, dataContext);
			}
			fxGantt.FlexyTable.Columns.Add(column);
		}

		private DataGridTemplateColumn CreateCustomColumn(PlanCustomFieldViewModel planCustomField)
		{
			// The custom field template dictionary is loaded for each column. Double fields get
			// the numeric templates and header style, and any other type gets the string ones; new
			// columns start 100 pixels wide.
			ResourceDictionary dictionary = new ResourceDictionary
			{
				Source = new Uri("pack://application:,,,/Elvedex.SYRELIN.Application;component/Styles/CustomFieldTemplates.xaml", UriKind.RelativeOrAbsolute)
			};
			string cellTemplateName = string.Empty;
			string cellEditTemplateName = string.Empty;
			Style headerStyle = null;
			if (planCustomField.Type == CustomFieldType.Double)
			{
				cellTemplateName = "DoubleCellTemplate";
				cellEditTemplateName = "DoubleCellEditTemplate";
				headerStyle = (Style) fxGantt.FlexyTable.Resources["NumGanttHeaderStyle"];
			}
			else
			{
				cellTemplateName = "StringCellTemplate";
				cellEditTemplateName = "StringCellEditTemplate";
				headerStyle = (Style) fxGantt.FlexyTable.Resources["TextGanttHeaderStyle"];
			}
			DataGridTemplateColumn column = new DataGridTemplateColumn
			{
				Header = planCustomField.Name,
				Width = new DataGridLength(100, DataGridLengthUnitType.Pixel),
				CellTemplate = dictionary[cellTemplateName] as DataTemplate,
				CellEditingTemplate = dictionary[cellEditTemplateName] as DataTemplate,
				HeaderStyle = headerStyle
			};

			column.SetValue(FrameworkElement.TagProperty, GanttColumnDescription.Property);
			return column;
		}

		private void SetDoubleStyleVisualTree(DataGridTemplateColumn column, string dataContext)
		{
			// Replaces the visual trees of both templates with trees built in code and bound to
			// the field, and applies the shared cell style.
			FrameworkElementFactory cellTemplateFactory = CreateDoubleCellTemplate(dataContext);
			FrameworkElementFactory cellEditTemplateFactory = CreateCellEditTemplate(dataContext);
			column.CellStyle = (Style) fxGantt.FlexyTable.Resources["PlanAndCostCellStyle"];
			column.CellTemplate.VisualTree = cellTemplateFactory;
			column.CellEditingTemplate.VisualTree = cellEditTemplateFactory;
		}

		private FrameworkElementFactory CreateCellEditTemplate(string dataContext)
		{
			// Edit tree: a busy-indicator root holding a TextBox whose Tag, not its Text, is bound
			// two-way to DoubleValue, updated on lost focus and styled by
			// CustomDoubleTextBoxStyle.
			FrameworkElementFactory binding = IsBusyCellFactory(dataContext);
			CommonBinding doubleValueBinding = new CommonBinding($"{dataContext}.DoubleValue")
			{
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
				NotifyOnTargetUpdated = true
				
			};
			FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBox));
			textBlockFactory.SetBinding(FrameworkElement.TagProperty, doubleValueBinding);
			object doubleEditTextBoxStyle = fxGantt.FlexyTable.Resources["CustomDoubleTextBoxStyle"];
			textBlockFactory.SetValue(FrameworkElement.StyleProperty, doubleEditTextBoxStyle);
			binding.AppendChild(textBlockFactory);
			return binding;
		}

		private FrameworkElementFactory CreateDoubleCellTemplate(string dataContext)
		{
			FrameworkElementFactory binding = IsBusyCellFactory(dataContext);
			// Display tree: a TextBlock showing DoubleValue one-way in round-trip R format under
			// the current culture.
			CommonBinding doubleValueBinding = new CommonBinding($"{dataContext}.DoubleValue")
			{
				StringFormat = "R",
				Mode = BindingMode.OneWay,
				ConverterCulture = CultureInfo.CurrentCulture,
				NotifyOnTargetUpdated = true,
				NotifyOnSourceUpdated = true
				
			};
			FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
			textBlockFactory.SetBinding(TextBlock.TextProperty, doubleValueBinding);
			object doubleTextStyle = fxGantt.FlexyTable.Resources["editableTextStyle"];
			textBlockFactory.SetValue(FrameworkElement.StyleProperty, doubleTextStyle);
			binding.AppendChild(textBlockFactory);
			return binding;
		}

		private void SetStringStyleVisualTree(DataGridTemplateColumn column, string dataContext)
		{
			FrameworkElementFactory cellTemplateFactory = CreateStringCellTemplate(dataContext);
			FrameworkElementFactory cellEditTemplateFactory = CreateStringEditTemplate(dataContext);
			column.CellStyle = (Style) fxGantt.FlexyTable.Resources["PlanAndCostCellStyle"];
			column.CellTemplate.VisualTree = cellTemplateFactory;
			column.CellEditingTemplate.VisualTree = cellEditTemplateFactory;
		}

		private static FrameworkElementFactory CreateStringEditTemplate(string dataContext)
		{
			// String edit tree: a TextBox bound two-way to StringValue and written back when it
			// loses focus.
			FrameworkElementFactory binding = IsBusyCellFactory(dataContext);
			CommonBinding doubleValueBinding = new CommonBinding($"{dataContext}.StringValue")
			{
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.LostFocus,
				NotifyOnTargetUpdated = true
			};
			FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBox));
			textBlockFactory.SetBinding(TextBox.TextProperty, doubleValueBinding);
			binding.AppendChild(textBlockFactory);
			return binding;
		}

		private static FrameworkElementFactory IsBusyCellFactory(string dataContext)
		{
			// Root of every custom field cell: a busy indicator bound to the field's IsBusy and
			// hidden on group rows through the inverted boolean converter on Data.IsGroup.
			FrameworkElementFactory binding = new FrameworkElementFactory(typeof(SimpleBusyIndicator));
			CommonBinding isBusyIndicatorBinding = new CommonBinding($"{dataContext}.IsBusy")
			{
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				NotifyOnTargetUpdated = true
			};
			CommonBinding isGroupBinding = new CommonBinding("Data.IsGroup")
			{
				Mode = BindingMode.OneWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
				NotifyOnTargetUpdated = true,
				Converter = new InvertedBooleanToVisibilityConverter()
			};
			binding.SetBinding(SimpleBusyIndicator.IsBusyProperty, isBusyIndicatorBinding);
			binding.SetBinding(VisibilityProperty, isGroupBinding);
			return binding;
		}

		private FrameworkElementFactory CreateStringCellTemplate(string dataContext)
		{
			// String display tree: a TextBlock bound one-way to StringValue.
			FrameworkElementFactory binding = IsBusyCellFactory(dataContext);
			CommonBinding doubleValueBinding = new CommonBinding($"{dataContext}.StringValue")
			{
				Mode = BindingMode.OneWay,
				NotifyOnTargetUpdated = true
				
			};
			FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
			textBlockFactory.SetBinding(TextBlock.TextProperty, doubleValueBinding);
			object stringTextStyle = fxGantt.FlexyTable.Resources["editableTextStyle"];
			textBlockFactory.SetValue(FrameworkElement.StyleProperty, stringTextStyle);
			binding.AppendChild(textBlockFactory);
			return binding;
		}

		#endregion
		public void Dispose()
		{
			// Settings are saved while the gantt and view model still exist. Events, handlers,
			// popups and header tracking are then released, the view model is disposed, undo
			// history and bindings are cleared, and finally the gantt is disposed.
			SaveUiSettings();
			TryUnsubscribeEvents();
			_columnHeaders.Clear();

			_popupFilter = null;
			_popupHeader = null;
			
			_headerMouseLeftButtonUpEventHandler = null;
			_headerMouseLeftButtonDownEventHandler = null;
			_headerMouseMoveEventHandler = null;

			_columnHeaders?.Clear();
			RootGrid = null;

			if (page != null)
			{
				page.DataContextChanged -= OnDataContextChanged;
				page.Unloaded -= PlansListView_OnUnloaded;
				page = null;
			}

			// The service is fetched before ViewModel.Dispose runs.
			var dataBaseService = ViewModel?.Services.GetService<IDataBaseService>();
			if (dataBaseService != null)
			{
				dataBaseService.PluginUnload -= OnPluginUnloaded;
			}

			ViewModel?.Dispose();
			
			DataContext = null;
			UndoRedoManager.UndoRedoManager.Instance()?.Clear();
			if (ribbon != null) BindingOperations.ClearAllBindings(ribbon);
			if (ScaleControl != null) BindingOperations.ClearAllBindings(ScaleControl);

			BindingOperations.ClearAllBindings(this);
			if (fxGantt != null)
			{
				if (fxGantt.FlexyTable != null)
					fxGantt.FlexyTable.LayoutUpdated -= UpdateColumnHeaders;
				fxGantt.TemplateApplied -= OnFxGanttOnTemplateApplied;
				fxGantt.FlexyTableCreated -= OnFxGanttOnFlexyTableCreated;
				fxGantt.Dispose();
				fxGantt = null;
			}

			ribbon = null;
			ScaleControl = null;
		}

		/// <summary>
		/// /Велосипед, для того чтобы заполнять ColumnHeaders
		/// Необходимо сделать, поскольку после double click на ячейку пропадают ColumnHeader
		/// </summary>
		private void FxTable_OnLoaded(object sender, RoutedEventArgs e)
		{
			if (ViewModel == null)
			{
				return;
			}

			// Load sequence: hide default columns, generate custom columns, snapshot these as
			// defaults, restore user settings on top, track headers on each layout pass, widen the
			// chart and ask the view model to reselect plans. Nothing runs without a view model.
			ViewModel.FlexyTable = fxGantt.FlexyTable;
			HideCollapsedByDefaultColumns();
			GenerateCustomColumns();
			SaveDefaultUiSettings();
			RestoreUiSettings();
			fxGantt.FlexyTable.LayoutUpdated -= UpdateColumnHeaders;
			fxGantt.FlexyTable.LayoutUpdated += UpdateColumnHeaders;
			UpdateFlexyGanttWidth();
			ViewModel.RaiseNeedSelectPlan();
		}

		private void TaskChatControl_OnMouseEnter(object sender, MouseEventArgs e)
		{
			// Hovering the chat marks new messages for the selected plan only while the chat is
			// shown.
			if (!ViewModel.ShowChat)
				return;
			ViewModel.SelectedPlan?.NotifyHasNewChatMessage();
		}

		private void DelButton_OnMouseEnter(object sender, MouseEventArgs e)
		{
			// Hover swaps the close icon between its blue and grey forms.
			if (sender is DpiImage im)
				im.IconName = "CloseBlue";
		}

		private void DelButton_OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is DpiImage im)
				im.IconName = "CloseGrey";
		}

		private void DeleteButton_OnClick(object sender, RoutedEventArgs e)
		{
			// The close button hides the chat through the view model.
			ViewModel.ShowChat = false;
		}

		private void NotificationSettings_OnMouseEnter(object sender, MouseEventArgs e)
		{
			if (sender is DpiImage im)
				im.IconName = "SettingsBlue";
		}

		private void NotificationSettings_OnMouseLeave(object sender, MouseEventArgs e)
		{
			if (sender is DpiImage im)
				im.IconName = "SettingsGrey";
		}

		private void NotificationSettings_OnClick(object sender, MouseButtonEventArgs e)
		{
			if (sender is DpiImage im)
			{
				// Toggles the chat settings popup under the clicked icon.
				TaskChatControl.SettingPopup.PlacementTarget = im;
				TaskChatControl.SettingPopup.IsOpen = !TaskChatControl.SettingPopup.IsOpen;
			}
		}

		public NavigationTargetViewModel GetViewModel()
		{
			return ViewModel;
		}

		private void ChatWindowContainer_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// The chat control is set up again whenever its container's visibility changes.
			TaskChatControl.SetupUi(false);
		}

		private void RadContextMenu_Opened(object sender, RoutedEventArgs e)
		{ }
		private void RadContextMenu_Opening(object sender, RadRoutedEventArgs e)
		{
			// A right click on a plan row that is not selected selects that row, replacing the
			// selection unless a Ctrl key is held. The menu's DataContext is then set to the page
			// view model so its commands bind there.
			if (!(sender is RadContextMenu menu))
				return;

			if (menu.DataContext is FlexyNodeData node && node.Data is ShortPlanViewModel)
			{
				var gridTable = fxGantt.FindVisualChild<FlexyTable>();
				if (gridTable != null && !gridTable.SelectedItems.Contains(node))
				{
					if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
						gridTable.SelectedItems.Clear();

					gridTable.SelectedItems.Add(node);
				}
			}

			menu.DataContext = ViewModel;
		}
	}
}
