/*
 * Shows a resource-load Gantt with a delayed hover popup for load details, three filter popups,
 * and a per-resource load dialog that opens on a row double-click. One hover popup is created once
 * and reused: entering a cell grid retargets it and starts a 300 ms timer, and the timer opens it
 * only if the pointer is still over that grid. The `_popupFilter` field tracks the filter popup
 * that is currently open, so toggling a filter button either opens a new popup or closes the
 * current one. Dispose detaches bindings and the scroll handler before disposing the view model
 * and emptying its collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.FlexyGantt;
using MelleRa.Windows.Controls.Gantt;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Controls.Controls;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.View
{
	/// <summary>
	/// Логика взаимодействия для LoadResourcesControl.xaml
	/// </summary>
	public partial class LoadResourcesControl : IDisposable
	{
		#region DependencyProperty

		/// <summary>
		/// DependencyProperty for <see cref="ShowHotChart"/> property.
		/// </summary>
		public static readonly DependencyProperty ShowHotChartProperty =
			DependencyProperty.Register("ShowHotChart", typeof(bool), typeof(LoadResourcesControl), new PropertyMetadata(false));
		/// <summary>
		/// Passed to the `ResourceLoadDialog` constructor when a single resource's load is opened.
		/// The default is 0.
		/// </summary>
		public static readonly DependencyProperty GanttScaleProperty =
			DependencyProperty.Register("GanttScale", typeof(byte), typeof(LoadResourcesControl), new PropertyMetadata((byte)0));
		#endregion

		/// <summary>
		/// When true, the single-resource dialog is limited to the view model's
		/// `HotChartStart`–`HotChartEnd` range; when false, no range is given.
		/// </summary>
		public bool ShowHotChart
		{
			get { return (bool)GetValue(ShowHotChartProperty); }
			set
			{
				SetValue(ShowHotChartProperty, value);
			}
		}

		public byte GanttScale
		{
			get { return (byte)GetValue(GanttScaleProperty); }
			set
			{
				SetValue(GanttScaleProperty, value);
			}
		}

		/// <summary>
		/// Holds the filter popup that is currently open, or null when none is open. It is reset by
		/// the popup's `Closed` handler and by the close paths in `OnFilterCall`.
		/// </summary>
		private Popup _popupFilter;
		/// <summary>
		/// A single popup shared by all cells. `FlexyRootGrid_OnMouseEnter` changes its target,
		/// data context and tooltip binding on each entry.
		/// </summary>
		private Popup _loadResourcePopup;
		private readonly DispatcherTimer _popupTimer;

		public LoadResourcesControl()
		{
			InitializeComponent();

			_loadResourcePopup = new Popup
			{
				IsOpen = false,
				Placement = PlacementMode.Bottom,
				VerticalOffset = 5,
				Child = new Controls.ResourceLoadToolTip()
				{
					ShowResource = true,
					Background = Brushes.White
				},
				PopupAnimation = PopupAnimation.Fade,
				AllowsTransparency = true,
			};
			// Moving onto the popup closes it, and so does leaving it. It therefore stays visible
			// only while the pointer is elsewhere.
			_loadResourcePopup.MouseEnter += (sender, args) => { _loadResourcePopup.IsOpen = false; };

			_loadResourcePopup.MouseLeave += (sender, args) => _loadResourcePopup.IsOpen = false;

			// The timer fires once per start because Tick stops it. For example, if the pointer
			// enters a cell and leaves after 200 ms, the popup stays closed at the 300 ms tick
			// because IsMouseOver is false.
			_popupTimer = new DispatcherTimer(DispatcherPriority.Normal) { Interval = TimeSpan.FromMilliseconds(300) };
			_popupTimer.Tick += (o, args) =>
			{
				// `PlacementTarget` is set before each Start, so it names the grid that was last
				// entered.
				if (_loadResourcePopup.PlacementTarget.IsMouseOver)
					_loadResourcePopup.IsOpen = true;
				_popupTimer.Stop();
			};
			Helper.InitCustomTimeScaleHeaders( this, false );
		}

		public Popup LoadResourcePopup => _loadResourcePopup;

		public ResourcesLoadViewModel ResourceModel => DataContext as ResourcesLoadViewModel;

		/// <summary>
		/// Handles double-clicks only on rows whose FlexyNodeData wraps a `ResourceViewModel`. Any
		/// other sender or data is ignored.
		/// </summary>
		private async void FlexyGantRowDoubleClickAsync(object sender, MouseButtonEventArgs e)
		{
			if( !( sender is DataGridRow row ) )
				return;
			if( !( row.DataContext is FlexyNodeData nodeData ) )
				return;
			if( !( nodeData.Data is ResourceViewModel resModel ) )
				return;

			await OnShowSingleResourceLoadAsync( resModel );
		}

		public async Task OnShowSingleResourceLoadAsync( ResourceViewModel resourceViewModel )
		{
			WorkTimeSchedule schedule = resourceViewModel.Resource.Calendar.Schedule;
			ResourceLoadDialogViewModel viewmodel;
			if( ShowHotChart )
				viewmodel = await ResourceLoadDialogViewModel.CreateAsync( resourceViewModel, schedule, ResourceModel.HotChartStart, ResourceModel.HotChartEnd );
			else
				viewmodel = await ResourceLoadDialogViewModel.CreateAsync( resourceViewModel, schedule );
			// A blank or whitespace-only resource name gets the localized placeholder title.
			string resName = (string.IsNullOrWhiteSpace(viewmodel.Resource.Name))? LocalizationResources.WithoutName :  viewmodel.Resource.Name;
			var resourceLoadDialog = new ResourceLoadDialog( GanttScale ){ DataContext = viewmodel, Title = resName };
			Helper.LaunchDialog( resourceLoadDialog );
		}

		/// <summary>
		/// Обработка потерика фокуса
		/// </summary>
		private void FlexyGanttLostFocus(object sender, RoutedEventArgs e)
		{
			// Clears the row selection when the chart loses focus.
			FlexyTable.SelectedIndex = -1;
		}

		/// <summary>
		/// Обработка скроллинга. Закрывается попап с подробной информацией по загрузке
		/// </summary>
		private void FlexyGanttScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// Closes the hover popup on every scroll, so it is not left showing beside a cell that
			// has moved.
			_loadResourcePopup.IsOpen = false;
		}

		private void DivisionFilterClick(object sender, RoutedEventArgs e)
		{
			// Acts only when the click comes from a ToggleButton, which is later unchecked when
			// the popup closes.
			if (!(e.OriginalSource is ToggleButton button)) return;

			//Названия групп
			List<ResourceViewModel> distResources = new List<ResourceViewModel>();
			// Flattens the resource tree so that departments from every level are offered, not
			// only the top-level ones.
			ResourceViewModelExtension.ResourcesTreeToList(ResourceModel.Resources, distResources);

			// The popup is built lazily by `OnFilterCall`. It offers the distinct non-empty
			// departments and receives the current `DivisionFilter`.
			Func<PopupFilter> popupFunc =
				() => new PopupFilter(distResources.Select(r => r.Resource.Department).Distinct().Where(group => !string.IsNullOrEmpty(group)), ResourceModel.DivisionFilter);

			// Always unchecks the button on close. The filter is replaced only if the popup
			// reports `Filtered`, so a popup dismissed without filtering leaves `DivisionFilter`
			// unchanged.
			EventHandler popupClose = (s, e1) =>
			{
				button.IsChecked = false;
				var pf = (PopupFilter) s;
				if (pf.Filtered)
				{
					ResourceModel.DivisionFilter = pf.FiltredList;
				}
			};
			OnFilterCall(button, popupFunc, popupClose);
		}

		/// <summary>
		/// Works the same way as the division filter, but offers the distinct non-empty resource
		/// descriptions and writes `PositionFilter`.
		/// </summary>
		private void PositionFilterClick(object sender, RoutedEventArgs e)
		{
			if (!(e.OriginalSource is ToggleButton button)) return;

			List<ResourceViewModel> distResources = new List<ResourceViewModel>();
			ResourceViewModelExtension.ResourcesTreeToList(ResourceModel.Resources, distResources);

			Func<PopupFilter> popupFunc =
				() => new PopupFilter(distResources.Select(r => r.Resource.Description).Distinct().Where(desc => !string.IsNullOrEmpty(desc)), ResourceModel.PositionFilter);

			EventHandler popupClose = (s, e1) =>
			{
				button.IsChecked = false;
				var pf = (PopupFilter) s;
				if (pf.Filtered)
				{
					ResourceModel.PositionFilter = pf.FiltredList;
				}
			};
			OnFilterCall(button, popupFunc, popupClose);
		}

		/// <summary>
		/// A free-text filter: `NameFilter` is seeded into the popup and replaced by its text only
		/// when `Filtered` is set.
		/// </summary>
		private void NameFilterClick(object sender, RoutedEventArgs e)
		{
			if (!(e.OriginalSource is ToggleButton button)) return;
			Func<Popup> popupFunc = () => new PopupTextFilter(ResourceModel.NameFilter);

			EventHandler popupClose = (s, e1) =>
			{
				button.IsChecked = false;
				var pf = (PopupTextFilter) s;
				if (pf.Filtered)
				{
					ResourceModel.NameFilter = pf.Filter;
				}
			};
			OnFilterCall(button, popupFunc, popupClose);
		}

		/// <summary>
		/// The button's checked state selects the action. When it is checked and a popup is already
		/// open, that popup is closed and nothing new opens. When it is checked and no popup is
		/// open, one is built, placed under the button and opened. When it is unchecked, the
		/// current popup is closed.
		/// </summary>
		private void OnFilterCall(ToggleButton button, Func<Popup> getPopupFilter, EventHandler closeHandler)
		{
			if (button.IsChecked == true)
			{
				if (_popupFilter != null)
				{
					_popupFilter.IsOpen = false;
					_popupFilter = null;
					return;
				}

				_popupFilter = getPopupFilter();

				_popupFilter.PlacementTarget = button;
				_popupFilter.IsOpen = true;
				// With `StaysOpen` false, a click outside the popup closes it, which raises
				// `Closed` and so runs the handlers below.
				_popupFilter.StaysOpen = false;
				_popupFilter.Closed += closeHandler;
				// Registered after `closeHandler`, so the caller's handler sees the popup before
				// the field is cleared. Clearing it lets the next click create a fresh popup.
				_popupFilter.Closed += (sender, args) => _popupFilter = null;
			}
			else
			{
				_popupFilter.IsOpen = false;
				_popupFilter = null;
			}
		}

		/// <summary>
		/// Подписка на скроллинг диаграммы
		/// </summary>
		private void FlexyGanttDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (!(e.NewValue is ResourcesLoadViewModel))
				return;

			if (GanttChart?.ScrollViewerElement != null)
			{
				// Removing the handler before adding it keeps exactly one subscription, even
				// though `Loaded` and each DataContext change both subscribe.
				GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
				GanttChart.ScrollViewerElement.ScrollChanged += FlexyGanttScrollChanged;
			}
		}

		/// <summary>
		/// Rebuilds the special lines from scratch: the today line always appears, and the deadline
		/// line appears only when an end time is given.
		/// </summary>
		private void AddSpecialLines(DateTime? projectEndTime)
		{
			SpecialLineInfos.Clear();
			SpecialLineInfos.Add(GetTodayLine());
			if (projectEndTime.HasValue)
				SpecialLineInfos.Add(GetDeadLine(projectEndTime.Value));
		}

		/// <summary>
		/// Линия дедлайна.
		/// </summary>
		/// <param name="projectEndTime">Дедлайн проекта.</param>
		/// <returns>Линия дедлайна.</returns>
		private static SpecialLineInfo GetDeadLine(DateTime projectEndTime)
		{
			// The line is placed one day after the end, keeping the time of day. For example, an
			// end at 14:00 puts the line at 14:00 on the following day.
			return new SpecialLineInfo
			{
				LineDateTime = projectEndTime.AddDays(1),
				ToolTipText = ResourceHelper.PlanToProject(LocalizationResources.PlanCriticalTimeHeader, LocalizationResources.PlanCriticalTimeHeaderNetwork),
				LineBrush = new SolidColorBrush(Colors.Red)
			};
		}

		/// <summary>
		/// Получает информационную строку о текущей дате.
		/// </summary>
		/// <returns>Сведения о текущей дате.</returns>
		private static SpecialLineInfo GetTodayLine()
		{
			// Placed at midnight of the current day, in green, with its title shown.
			return new SpecialLineInfo
			{
				LineDateTime = DateTime.Today,
				ToolTipText = LocalizationResources.Today,
				LineBrush = new SolidColorBrush(Color.FromRgb(67,160,71)),
				ShowTitle = true
			};
		}

		/// <summary>
		/// Bindings and item sources are cleared first, and then the scroll handler is removed.
		/// Only after that is the view model disposed and its collections emptied.
		/// </summary>
		public void Dispose()
		{
			if (FlexyTable != null)
			{
				BindingOperations.ClearAllBindings(FlexyTable);
				FlexyTable.ItemsSource = null;
			}
			if (FlexyTree != null)
			{
				BindingOperations.ClearAllBindings(FlexyTree);
				FlexyTree.ItemsSource = null;
			}
			BindingOperations.ClearAllBindings(this);

			if (GanttChart?.ScrollViewerElement != null)
			{
				GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
			}

			// `ResourceModel` is re-read from DataContext on each line. The null-conditional calls
			// skip everything when the DataContext is not a `ResourcesLoadViewModel`.
			ResourceModel?.Dispose();
			ResourceModel?.Groups?.Clear();
			ResourceModel?.FilteredResources?.Clear();
			ResourceModel?.Resources?.Clear();
		}

		private void FlexyRootGrid_OnMouseEnter(object sender, MouseEventArgs e)
		{
			// Re-entering the grid that the popup is already open on does nothing, which avoids
			// closing and restarting it.
			if (!(sender is Grid grid) || ( Equals(_loadResourcePopup.PlacementTarget, grid) && _loadResourcePopup.IsOpen)) return;
			_loadResourcePopup.IsOpen = false;
			_loadResourcePopup.PlacementTarget = grid;
			_loadResourcePopup.DataContext = grid.DataContext;

			Controls.ResourceLoadToolTip toolTip = _loadResourcePopup.Child as Controls.ResourceLoadToolTip;
			if( toolTip == null )
				return;
			// The one-way binding keeps the tooltip's `WorkDay` in step with the cell data's
			// `Value` while the popup is attached to that cell.
			Binding binding = new Binding {Source = grid.DataContext, Path = new PropertyPath("Value"), Mode = BindingMode.OneWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged};
			BindingOperations.SetBinding( toolTip, Controls.ResourceLoadToolTip.WorkDayProperty, binding );

			_popupTimer.Start();
		}

		private void LoadResourcesControl_OnMouseLeave(object sender, MouseEventArgs e)
		{
			// The popup stays open if the pointer left the control by moving onto the popup
			// itself.
			if (_loadResourcePopup.IsMouseOver) return;
			_loadResourcePopup.IsOpen = false;
		}

		private void LoadResourcesControl_OnLoaded(object sender, RoutedEventArgs e)
		{
			// Uses the same remove-then-add subscription as the DataContext handler, and does
			// nothing when the chart's scroll viewer is not available.
			if (GanttChart?.ScrollViewerElement == null) return;
			GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
			GanttChart.ScrollViewerElement.ScrollChanged += FlexyGanttScrollChanged;
		}
	}
}
