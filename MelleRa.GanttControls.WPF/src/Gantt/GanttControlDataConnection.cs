/*
 * Keeps the control's ItemsSource, its collection-change subscription and the resulting
 * IGanttModel in step. OnItemsSourceUpdated assigns DataSource, whose setter moves the
 * CollectionChanged handler from the old collection to the new one, and then UpdateModel builds
 * the model. On a Replace or Reset notification the connection drops its source, which also
 * unsubscribes it, and asks the control to refresh the binding. On Reset it first records the
 * vertical scroll percent in oldVScrollPercent. A one-shot LayoutUpdated handler on the table then
 * reapplies that percent.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Provider;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
namespace MelleRa.Windows.Controls.Gantt
{
	internal class GanttControlDataConnection
	{
		IEnumerable _dataSource;
		GanttControl GanttControl { get; set; }
		/// <summary>
		/// Written by the Reset branch and read by GanttTable_LayoutUpdated after the next table
		/// layout pass.
		/// </summary>
		double oldVScrollPercent;
		public GanttControlDataConnection(GanttControl gc)
		{
			this.GanttControl = gc;
		}
		private IEnumerable DataSource
		{
			get { return _dataSource; }
			set
			{
				// Reference comparison, so assigning the same collection again neither
				// unsubscribes nor subscribes twice.
				if (_dataSource != value)
				{
					if (_dataSource != null) { UnwireDataSourceEvents(); } //detach previous collection
					_dataSource = value;
					if (_dataSource != null) { WireDataSourceEvents(); } //attach current collection
				}
			}
		}
		public IGanttModel Model { get; set; }
		internal void OnItemsSourceUpdated()
		{
			DataSource = GanttControl.ItemsSource;
			UpdateModel(DataSource);
		}
		private void UpdateModel(IEnumerable items)
		{
			if (items == null)
			{
				Model = null;
				return;
			}
			// A source that already implements IGanttModel is used as it is, so none of the
			// control's binding settings or its filter are applied to it.
			if (items is IGanttModel)
			{
				Model = items as IGanttModel;
				return;
			}
			var gc = this.GanttControl;
			// Any other enumerable is wrapped in a new model built from the control's current
			// dates, options and bindings; CanShiftInProgressTasks is set after construction.
			Model = new DataBoundGanttModel(items, gc.ProjectStartDate, gc.ProjectEndDate, gc.ScheduleFrom,
				gc.ValidateDependencySetting, gc.EnforceDependencyConstraints, gc.AutoCalculateSummaryTaskTimes,
				gc.AdjustDurationOnAssignment, gc.LagStringUnitsInHours, gc.IDBinding, gc.SortOrderBinding, gc.NameBinding,
				gc.IndentLevelBinding, gc.StartTimeBinding, gc.PreferredStartTimeBinding, gc.EffortBinding, gc.EndTimeBinding,
				gc.PredecessorIndicesBinding, gc.ProgressPercentBinding, gc.ScheduleBinding, gc.DescriptionBinding,
				gc.ResourceItemsSource, gc.ResourceNameBinding, gc.ResourceIDBinding, gc.ResourceScheduleBinding,
				gc.AssignedResourcesBinding, gc.WBSIDBinding, gc.CustomProgressCalculation, gc.WorkTimeSchedule,
				gc.Model_ShouldEnforceDependencyConstraints, gc.ProvideWBSID, gc.AssgnResourcesStringConverter,
				gc.IsReadOnlyBinding, gc.IsStartTimeBlockedForCorrectionBinding, gc.IsEndTimeBlockedForCorrectionBinding,
				gc.DurationBinding)
			{ CanShiftInProgressTasks = gc.CanShiftInProgressTasks };
			// The filter is applied only on this path, not when the source is null or already an
			// IGanttModel.
			if (gc.FilterActivites != null)
				Model.Filter(gc.FilterActivites, gc.FilterOptions);
		}
		private void UnwireDataSourceEvents()
		{
			var notifyingDataSource = DataSource as INotifyCollectionChanged;
			if (notifyingDataSource != null)
				notifyingDataSource.CollectionChanged -= NotifyingDataSource_CollectionChanged;
		}
		private void WireDataSourceEvents()
		{
			var notifyingDataSource = DataSource as INotifyCollectionChanged;
			if (notifyingDataSource != null)
				notifyingDataSource.CollectionChanged += NotifyingDataSource_CollectionChanged;
		}
		private void NotifyingDataSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only Replace and Reset are handled here; Add, Remove and Move notifications cause no
			// action.
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Replace:
					// Clearing DataSource unsubscribes from the collection, so no further changes
					// are handled until DataSource is assigned again.
					DataSource = null;
					GanttControl.RefreshModelBinding();
					break;
				case NotifyCollectionChangedAction.Reset:
					// When the grid is visible, the position comes from the table's scroll
					// provider, if one exists. Otherwise the chart's position is read, both ignore
					// flags are set, and the chart is scrolled to the top.
					if (GanttControl.GanttChart.IsGridVisible)
					{
						if (GanttControl.GanttTable.GetScrollProvider() != null)
						{
							oldVScrollPercent = GanttControl.GanttTable.GetScrollProvider().VerticalScrollPercent;
						}
					}
					else
					{
						oldVScrollPercent = GanttControl.GanttChart.GetVerticalScrollPercent();
						GanttControl.ignoreChartScroll = true;
						GanttControl.ignoreGridScroll = true;
						GanttControl.GanttChart.SetVerticalScrollPercent(0.0);
					}
					DataSource = null;
					GanttControl.RefreshModelBinding();
					// Subscribed after the refresh so the restore runs once the table has laid out
					// the rebuilt rows; the handler removes itself.
					GanttControl.GanttTable.LayoutUpdated += GanttTable_LayoutUpdated;
					break;
			}
		}
		void GanttTable_LayoutUpdated(object sender, EventArgs e)
		{
			IScrollProvider scrollProvider = GanttControl.GanttTable.GetScrollProvider();
			if (scrollProvider != null)
			{
				// -1 is the UI Automation NoScroll value, which leaves that axis unchanged. So
				// only scrollable axes move: vertical back to the saved percent, horizontal to the
				// left edge.
				double horizontalScrolldPercent = -1.0;
				double verticalScrolldPercent = -1.0;
				if (scrollProvider.VerticallyScrollable)
				{
					verticalScrolldPercent = oldVScrollPercent;
				}
				if (scrollProvider.HorizontallyScrollable)
				{
					horizontalScrolldPercent = 0.0;
				}
				scrollProvider.SetScrollPercent(horizontalScrolldPercent, verticalScrolldPercent);
			}
			// Unsubscribes even when no scroll provider was found, so the restore is attempted on
			// one layout pass only.
			this.GanttControl.GanttTable.LayoutUpdated-= GanttTable_LayoutUpdated;
		}
	}
}
