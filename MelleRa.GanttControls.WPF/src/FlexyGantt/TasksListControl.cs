using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.GanttControls.HierarchicalModel;
using MelleRa.Windows.Controls.Gantt.Utils;
using System.Windows.Input;

namespace MelleRa.Windows.Controls.FlexyGantt
{
	/// <summary>
	/// Represents all the tasks rendered in a scheduled row.
	/// </summary>
	public class TasksListControl : ItemsControl, IDisposable
	{
		#region Delcarations


		private FlexyGanttChartRows parent;
		private GanttChart _gchart;
		private FlexyGantt _fgantt;

		private Panel tasksPanel;

		#endregion


		public GanttChart GanttChart
		{
			get
			{
				// The GanttChart ancestor is looked up once through the parent and cached.
				if (this._gchart == null)
					this._gchart = this.parent.FindAncestor<GanttChart>();
				return this._gchart;
			}
		}

		protected internal FlexyGantt FlexyGantt
		{
			get 
			{
				if (_fgantt == null)
					this._fgantt = this.parent.FindAncestor<FlexyGantt>();
				return _fgantt;
			}
		}

		/// <summary>
		/// Gets the <see cref="FlexyGanttChartRows"/> instance in which this control is rendered.
		/// </summary>
		public FlexyGanttChartRows ParentContainer
		{
			get { return parent; }
		}

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty SelfProperty =
            DependencyProperty.Register("Self", typeof(TasksListControl), typeof(TasksListControl), new PropertyMetadata(null));

        /// <summary>
        /// Gets or sets the self reference.
        /// </summary>
        public TasksListControl Self
        {
            get { return (TasksListControl)GetValue(SelfProperty); }
            private set { SetValue(SelfProperty, value); }
        }



		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty WorkTimeScheduleProperty =
			 DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(TasksListControl), new PropertyMetadata(null));


		/// <summary>
		/// Gets or sets the work time schedule at the current schedule row.
		/// </summary>
		public WorkTimeSchedule WorkTimeSchedule
		{
			get { return (WorkTimeSchedule)GetValue(WorkTimeScheduleProperty); }
			set { SetValue(WorkTimeScheduleProperty, value); }
		}


		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty SelectionFillOpacityProperty =
			 DependencyProperty.Register("SelectionFillOpacity", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0d));

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty SelectionFillProperty =
			 DependencyProperty.Register("SelectionFill", typeof(Brush), typeof(TasksListControl), new PropertyMetadata(null));




		#region Cue Borders

		bool isInStandby = true;
		List<OverlappingBlock> blocks = new List<OverlappingBlock>();

		#endregion

		/// <summary>
		/// Constructs a new instance of <see cref="TasksListControl"/>.
		/// </summary>
		public TasksListControl(FlexyGanttChartRows parent)
		{
			DefaultStyleKey = typeof(TasksListControl);
			this.Self = this;
			this.IsTemplateApplied = false;

			this.Focusable = false;

			this.parent = parent;

			// The height follows the parent's RowHeight until UpdateItemsSourceAndTemplates
			// replaces it with the FlexyGantt row height binding, when that binding exists.
			this.SetBinding(HeightProperty, new Binding("RowHeight") { Source = parent });

			this.HorizontalAlignment = HorizontalAlignment.Stretch;

			// The cue borders take the control's own height.
			this.SetBinding(CueBorderHeightProperty, new Binding("Height") { Source = this });
			this.SetBinding(WorkTimeScheduleProperty, new Binding("WorkTimeSchedule") { Source = this.GanttChart });
			// The converter maps the bool to an int, so the property's default of -1 can mean "not
			// yet bound".
			this.SetBinding(IsParentTypeRowNullableProperty, new Binding("IsParentType") { Converter = new Gantt.Utils.BoolToIntConverter() });
			this.SetBinding(ViewWidthProperty, new Binding("ViewWidth") { Source = GanttChart });
			this.SetBinding(BackgroundProperty, new Binding("TreeViewItem.Background"));
			this.SetBinding(SelectionFillOpacityProperty, new Binding("TreeViewItem.SelectionFillOpacity"));
			this.SetBinding(SelectionFillProperty, new Binding("TreeViewItem.SelectionFill"));

			//Bind only in loaded. If binding existed before, then we will receive
			//another DataContext changed event and unnecessarily execute these functions again
			Loaded += TasksListControl_Loaded;


			this.SetBinding(TaskBarBrowseToCueLeftTemplateProperty, new Binding("TaskBarBrowseToCueLeftTemplate") { Source = FlexyGantt });
			this.SetBinding(TaskBarBrowseToCueRightTemplateProperty, new Binding("TaskBarBrowseToCueRightTemplate") { Source = FlexyGantt });

			//These may get customized by users and we need to set the binding immediately. Otherwise, binding will never happen
			ClearValue(TasksListRowBackgroundTemplateProperty);
			SetTaskBarBackgroundTemplateBinding();

			//These may get customized by users and we need to set the binding immediately. Otherwise, binding will never happen
			ClearValue(TasksListRowForegroundTemplateProperty);
			SetTaskBarForegroundTemplateBinding();
		}

		public void Prepare()
		{
			// Clears standby first, because UpdateItemsSourceAndTemplates returns early while the
			// control is in standby.
			this.isInStandby = false;
			
			
			UpdateItemsSourceAndTemplates();

			this.SizeChanged	+= TasksListControl_SizeChanged;
			GanttChart.ViewportTimeRangeChanged += GanttChart_ViewportTimeRangeChanged;
			GanttChart.ViewTimeRangeChanged += GanttChart_ViewTimeRangeChanged;
			
		}
		private void SetupBinding(Binding binding, DependencyProperty prop, object dataContext)
		{
			// Copies the path, converter, converter parameter and mode into a new Binding. When a
			// converter has no parameter, this row's DataContext is passed as the parameter.
			var b = new Binding() { Path = binding.Path, Converter = binding.Converter, ConverterParameter = binding.ConverterParameter, Mode = binding.Mode };
			if (dataContext != null)
				b.Source = dataContext;
			if (b.Converter != null && b.ConverterParameter == null)
				b.ConverterParameter = this.DataContext;
			this.SetBinding(prop, b);
		}
		void IDisposable.Dispose()
		{
			
		}
		public void CleanUp()
		{
			this.isInStandby = true;

			if (ItemsSource != null && ItemsSource is TimeRangeFilteredItems)
				((TimeRangeFilteredItems)ItemsSource).Dispose();
			// The filtered items source is disposed before the reference is dropped. The chart
			// events are also unsubscribed, so a control that has been cleaned up no longer reacts
			// to the chart.
			ItemsSource = null;
			if (GanttChart != null)
			{
				GanttChart.ViewportTimeRangeChanged -= GanttChart_ViewportTimeRangeChanged;
				GanttChart.ViewTimeRangeChanged -= GanttChart_ViewTimeRangeChanged;
			}
			SizeChanged -= TasksListControl_SizeChanged;
			Loaded -= TasksListControl_Loaded;
			DataContext = null;
		}

		void TasksListControl_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (e.HeightChanged)
			{
				// Redoes the grouping of every block whenever the row height changes. A copy of
				// the list is passed because BlockIntact changes the list.
				BlockIntact(blocks.ToArray());
			}
		}

		private void SetTaskBarBackgroundTemplateBinding()
		{
			var binding = new Binding("TasksListRowBackgroundTemplate") { Source = FlexyGantt };
			this.SetBinding(TasksListRowBackgroundTemplateProperty, binding);
			
		}

		private void SetTaskBarForegroundTemplateBinding()
		{
			var binding = new Binding("TasksListRowForegroundTemplate") { Source = FlexyGantt };
			this.SetBinding(TasksListRowForegroundTemplateProperty, binding);

		}

		public void ClearBindings()
		{
			this.ClearValue(HeightProperty);
			this.ClearValue(ItemTemplateProperty);
			this.ClearValue(VisibilityProperty);
			this.ClearValue(IsParentTypeRowNullableProperty);
			this.ItemsSource = null;

		}

		void TasksListControl_Loaded(object sender, RoutedEventArgs e)
		{
			//Unsubscribe the event here to prevent this event being called when
			//things like containers shuffling will happen
			this.Loaded -= TasksListControl_Loaded;

			// The overlap grouping on load is done only for ShrinkHeight. The items panel is the
			// first visual child of the ItemsPresenter, and it exists only after the template has
			// been applied.
			if (this.FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.ShrinkHeight)
			{
				ItemsPresenter ip = this.GetChild<ItemsPresenter>(false);
				if (ip != null && VisualTreeHelper.GetChildrenCount(ip) > 0)
				{
					tasksPanel = VisualTreeHelper.GetChild(ip, 0) as Panel;
					// Assumes that every child of the panel is a TaskItemControl.
					foreach (TaskItemControl entity in tasksPanel.Children)
						this.OnNewEntityAdded(entity);

					this.ComputeIndicesAndHeight();
				}
			}

			this.UpdateMaxOverlappingTasksCount();
		}


		internal void UpdateMaxOverlappingTasksCount()
		{
			if (this.FlexyGantt.OverlappedTasksRenderingOptimization != OverlappedTasksRenderingOptimization.ShrinkHeight) return;


			// The count starts at 1, so a row with no blocks still reports one row of tasks.
			int maxTasks = 1;
			foreach (OverlappingBlock block in blocks)
			{
				int rows = block.GetRowCount();
				maxTasks = rows > maxTasks ? rows : maxTasks;
			}

			// Saves the value on the node data so the row can size itself for its deepest overlap.
			if (this.DataContext is FlexyNodeData) ((FlexyNodeData)this.DataContext).MaxOverlappingBlocksRowCount = maxTasks;
		}

		/// <summary>
		/// Reinits the positions and bounds of the children
		/// </summary>
		internal void ComputeIndicesAndHeight()
		{
			foreach (OverlappingBlock block in blocks)
				block.ComputeIndicesAndHeight();
		}

		internal bool RemoveEntity(OverlappingBlock block, TaskItemControl entity)
		{
			bool removed = block.Entities.Remove(entity);
			if (block.Entities.Count == 0)
				RemoveBlock(block);
			return removed;
		}

		internal bool RemoveBlock(OverlappingBlock block)
		{
			return blocks.Remove(block);
		}

		/// <summary>
		/// Computes overlapping blocks for entities in the given empty blocks
		/// </summary>
		internal void BlockIntact(OverlappingBlock[] blocksList)
		{
			if (blocksList.Length == 0)
			{
				UpdateMaxOverlappingTasksCount();
				return;
			}
			// Collects every entity of the given blocks before the blocks are removed, so the
			// entities can be regrouped from scratch.
			IList entities = blocksList.SelectMany(b => b.Entities, (b, e) => e).ToList();

			//Remove them from the parent blocks
			foreach (OverlappingBlock block in blocksList)
				blocks.Remove(block);

			//Recheck overlapping blocks for each one
			List<OverlappingBlock> affectedBlocks = new List<OverlappingBlock>();
			// Regrouping can merge entities into blocks that were not in the input, and those
			// blocks are recomputed too.
			foreach (TaskItemControl entity in entities)
			{
				// Takes the block returned for each entity so that it gets recomputed below.
				var decremented = this.OnNewEntityAdded(entity);

				//Avoid dups
				if (!affectedBlocks.Contains(decremented))
					affectedBlocks.Add(decremented);
			}

			foreach (OverlappingBlock block in affectedBlocks)
			{
				block.ComputeIndicesAndHeight();
			}

            UpdateMaxOverlappingTasksCount();
		}

		internal OverlappingBlock GetIntersectingBlock(TaskItemControl entity)
		{
			OverlappingBlock intersectingBlock = null;
			foreach (OverlappingBlock block in blocks)
			{
				if (block.IsOverlapping(entity,false))
				{
					intersectingBlock = block;
					break;
				}
			}

			return intersectingBlock;
		}

		internal List<OverlappingBlock> GetIntersectingBlocks(TaskItemControl entity)
		{
			List<OverlappingBlock> intersectingBlocks = new List<OverlappingBlock>();
			foreach (OverlappingBlock block in blocks)
			{
				if (block.IsOverlapping(entity,false))
				{
					intersectingBlocks.Add(block);	
				}
			}

			return intersectingBlocks;
		}

		/// <summary>
		/// Puts an entity into the overlap blocks. With no overlapping block, a new block is
		/// created. With one, the entity joins it. With several, they are merged into one new block
		/// that replaces them, so any two overlapping entities always end up in the same block.
		/// </summary>
		internal OverlappingBlock OnNewEntityAdded(TaskItemControl entity)
		{
			var intersectingBlocks = new List<OverlappingBlock>();
			OverlappingBlock containingBlock = null;
			foreach (OverlappingBlock block in blocks)
			{
				if (block.IsOverlapping(entity, true))
				{
					intersectingBlocks.Add(block);
				}
			}

			if (intersectingBlocks.Count == 0)
			{
				containingBlock = new OverlappingBlock(entity);
				blocks.Add(containingBlock);

			}
			else if (intersectingBlocks.Count == 1)
			{
				intersectingBlocks[0].AddEntity(entity);
				containingBlock = intersectingBlocks[0];
			}
			else
			{
				// Merge case. If the entity overlaps blocks A and B, then A, B and the entity
				// become one block, and A and B are removed from the list.
				containingBlock = new OverlappingBlock(entity);
				foreach (OverlappingBlock block in intersectingBlocks)
				{
					foreach (TaskItemControl child in block.Entities)
					{
						containingBlock.AddEntity(child);
					}
					blocks.Remove(block);
				}

				blocks.Add(containingBlock);
			}

			return containingBlock;
		}

        #region ViewWidth

        /// <summary>
        /// Dependency Property.
        /// </summary>
        public static readonly DependencyProperty ViewWidthProperty =
            DependencyProperty.Register("ViewWidth", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

        /// <summary>
        /// Gets or sets the view width.
        /// </summary>
        public double ViewWidth
        {
            get { return (double)this.GetValue(ViewWidthProperty); }
            set { this.SetValue(ViewWidthProperty, value); }
        }
        #endregion

		#region TaskBarBrowseToCueLeftTemplate

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty TaskBarBrowseToCueLeftTemplateProperty =
			 DependencyProperty.Register("TaskBarBrowseToCueLeftTemplate",
				  typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(CueTemplatePropertyChanged));

		/// <summary>
		/// Gets or sets the control template for the cue to left of TaskBar. By default it is an ArrowControl.
		/// </summary>
		public ControlTemplate TaskBarBrowseToCueLeftTemplate
		{
			get { return (ControlTemplate)GetValue(TaskBarBrowseToCueLeftTemplateProperty); }
			set { SetValue(TaskBarBrowseToCueLeftTemplateProperty, value); }
		}
		#endregion

		#region TaskBarBrowseToCueRightTemplate

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty TaskBarBrowseToCueRightTemplateProperty =
			 DependencyProperty.Register("TaskBarBrowseToCueRightTemplate",
				  typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the control template for the cue to right of TaskBar. By default it is an ArrowControl.
		/// </summary>
		public ControlTemplate TaskBarBrowseToCueRightTemplate
		{
			get { return (ControlTemplate)GetValue(TaskBarBrowseToCueRightTemplateProperty); }
			set { SetValue(TaskBarBrowseToCueRightTemplateProperty, value); }
		}
		#endregion

		#region TasksListRowBackgroundTemplate

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty TasksListRowBackgroundTemplateProperty =
			 DependencyProperty.Register("TasksListRowBackgroundTemplate",
				  typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the control template for the TasksList
		/// </summary>
		public ControlTemplate TasksListRowBackgroundTemplate
		{
			get { return (ControlTemplate)GetValue(TasksListRowBackgroundTemplateProperty); }
			set { SetValue(TasksListRowBackgroundTemplateProperty, value); }
		}
		#endregion

		#region TasksListRowForeground

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty TasksListRowForegroundTemplateProperty =
			 DependencyProperty.Register("TasksListRowForegroundTemplate",
				  typeof(ControlTemplate), typeof(TasksListControl), new PropertyMetadata(null));

		/// <summary>
		/// Gets or sets the control template for the TasksList
		/// </summary>
		public ControlTemplate TasksListRowForegroundTemplate
		{
			get { return (ControlTemplate)GetValue(TasksListRowForegroundTemplateProperty); }
			set { SetValue(TasksListRowForegroundTemplateProperty, value); }
		}
		#endregion

		#region IsParentTypeRow

		/// <summary>
		/// Gets whether the row is a parent row.
		/// </summary>
		public bool IsParentTypeRow
		{
			get { return IsParentTypeRowNullable == 1; }
		}

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty IsParentTypeRowNullableProperty =
			 DependencyProperty.Register("IsParentTypeRowNullable", typeof(int), typeof(TasksListControl), new PropertyMetadata(-1, IsParentTypeRowChanged));

		/// <summary>
		/// Gets or sets whether the row is a parent row
		/// </summary>
		private int IsParentTypeRowNullable
		{
			get { return (int)GetValue(IsParentTypeRowNullableProperty); }
			set { SetValue(IsParentTypeRowNullableProperty, value); }
		}

		private static void IsParentTypeRowChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			((TasksListControl)source).UpdateItemsSourceAndTemplates();
		}
		#endregion

		private void UpdateItemsSourceAndTemplates()
		{
			// Does nothing until the parent-row flag has been bound (-1 means not yet set),
			// Prepare has cleared standby, and the DataContext is a FlexyNodeData. This is because
			// the property callback can fire earlier.
			if (IsParentTypeRowNullable == -1 || this.isInStandby || this.DataContext == null || !(this.DataContext is FlexyNodeData))
				return;

			if (IsParentTypeRow)
			{
				var templateBind = new Binding("ParentTaskItemTemplate") { Source = parent };
				this.SetBinding(ItemTemplateProperty, templateBind);
			}
			else
			{
				var templateBind = new Binding("TaskItemTemplate") { Source = parent };
				this.SetBinding(ItemTemplateProperty, templateBind);
			}

			//The global bind refers to the datacontext of flexygantt. here the datacontext is different
			var treeNode = this.DataContext as FlexyNodeData;
			if (this.FlexyGantt.RowHeightBinding != null)
			{
				var copy = BindingUtils.CreateBindingCopy(this.FlexyGantt.RowHeightBinding, false);
				this.SetBinding(HeightProperty, copy);
			}

			if (treeNode.IsParentType)
			{
				// Without a task list binding, the row shows its own data item as its only task.
				if (parent.ParentTaskListBinding == null)
				{
					List<object> dummy = new List<object>();dummy.Add(treeNode.Data);
					ItemsSource = dummy;
				}
				else
				{
					if (!this.FlexyGantt.UseTimeRangeFilteredTasksInRows)
						SetupBinding(parent.ParentTaskListBinding, ItemsSourceProperty, treeNode.Data);
					else
					{
						// The ValueBinder reads the task list once and is disposed right after.
						// The filtered wrapper keeps that enumerable, not a live binding.
						var binder = new ValueBinder<IEnumerable>(treeNode.Data, parent.ParentTaskListBinding, BindingMode.OneWay);
						ItemsSource = new TimeRangeFilteredItems(this.FlexyGantt, binder.Value, parent.ParentTaskStartTimeBinding, parent.ParentTaskEndTimeBinding);
						binder.Dispose();
					}
				}
			}
			else
			{
				if (parent.TaskListBinding == null)
				{
					List<object> dummy = new List<object>(); dummy.Add(treeNode.Data);
					ItemsSource = dummy;
				}
				else
				{
                    if (!this.FlexyGantt.UseTimeRangeFilteredTasksInRows)
                    {
                        SetupBinding(parent.TaskListBinding, ItemsSourceProperty, treeNode.Data);
                    }
                    else
                    {
                        var binder = new ValueBinder<IEnumerable>(treeNode.Data, parent.TaskListBinding, BindingMode.OneWay);
                        this.ItemsSource = new TimeRangeFilteredItems(this.FlexyGantt, binder.Value, parent.TaskStartTimeBinding, parent.TaskEndTimeBinding);
                        binder.Dispose();
                    }
				}
			}

			// Rebuilds the cue tracker, because ItemsSource may have changed.
			InitBrowseToCueTracker();
		}

		#region Container actions


		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
			
			//ItemsPresenter might not have been initialized at the phase of creating temp controls, so dispatcher is necessary.
			this.Dispatcher.BeginInvoke((Action)(() =>
			{
				UpdateBrowseToTaskCuesStates();
			}));

			// The regrouping below runs for any optimization other than None, but the max row
			// count only changes for ShrinkHeight.
			if (this.FlexyGantt.OverlappedTasksRenderingOptimization == OverlappedTasksRenderingOptimization.None) return;

			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				List<OverlappingBlock> affectedBlocks = new List<OverlappingBlock>(); ;

				foreach (var item in e.NewItems)
				{
					// The container is looked up by item. This assumes one has already been
					// generated for each new item.
					var entity = (this.ItemContainerGenerator.ContainerFromItem(item) as TaskItemControl);
                    
					var affectedBlock = this.OnNewEntityAdded(entity);

					//Avoid dups
					if (!affectedBlocks.Contains(affectedBlock))
						affectedBlocks.Add(affectedBlock);
				}

				// Regroups the touched blocks, since adding an entity can bring blocks together.
				BlockIntact(affectedBlocks.ToArray());
			}
			else if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				List<OverlappingBlock> affectedBlocks = new List<OverlappingBlock>();
				FieldInfo disc = typeof(System.Windows.Data.BindingExpressionBase).GetField("DisconnectedItem", BindingFlags.NonPublic | BindingFlags.Static);
				object disconnectedItem = disc.GetValue(null);

				// Finds the task controls whose DataContext is the framework's internal
				// disconnected-item sentinel, read through reflection because the field is not
				// public. The list is materialized first so the blocks can be changed inside the
				// loop.
				foreach (TaskItemControl entity in blocks.SelectMany(b => b.Entities, (b, e1) => new { b, e1 }).Where(a => a.e1.DataContext == disconnectedItem).Select(a => a.e1).ToList())
				{

					// Removes each entity from the first block that holds it. Each affected block
					// is recorded once, and BlockIntact then regroups that block's remaining
					// entities.
					foreach (OverlappingBlock block in blocks)
					{
						var binding = block.Entities.FirstOrDefault(e2 => e2 == entity);
						if (binding != null)
						{
							block.Entities.Remove(binding);
							if (affectedBlocks.Contains(block)) break;
							affectedBlocks.Add(block);
							break;
						}
					}

				}

				BlockIntact(affectedBlocks.ToArray());
			}
			else if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				//This is fired in only one case - when the whole control is refreshed i.e either Items or ItemsSource 
				//properties are set on the TasksListControl
				//In flexygantt, these are not re-set usually and it is the item that is _changed_ here, so we are not
				//going to really get this action
				this.blocks.Clear();
			}

			this.UpdateMaxOverlappingTasksCount();
		}

		

		/// <summary>
        /// Initializes a new derived type for <see cref="TaskItemControl"/> to be
		/// used as a container.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			
			TaskItemControl taskItemControl = new TaskItemControl(this);

			return taskItemControl;
		}

		/// <summary>
		/// Initializes extended context for the specified container.
		/// </summary>
		/// <param name="element">Container that was just created.</param>
		/// <param name="item">Item that was bound against the container.</param>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			TaskItemControl taskItemControl = element as TaskItemControl;

			// The template selector comes from the parent's GC member, and it is set before the
			// ItemContainerAdded event is raised.
			taskItemControl.ContentTemplateSelector = this.parent.GC.TaskItemTemplateSelector;

			if (ItemContainerAdded != null)
				ItemContainerAdded(this, new TasksListControlChildEventArgs(taskItemControl));

			base.PrepareContainerForItemOverride(element, item);
		}

		/// <summary>
		/// Clears extended context from the specified container.
		/// </summary>
		/// <param name="element">Container to clear.</param>
		/// <param name="item">Item that was bound against the container.</param>
		protected override void ClearContainerForItemOverride(DependencyObject element, object item)
		{
			// The container is disposed after the removal event has been raised.
			base.ClearContainerForItemOverride(element, item);
			if (ItemContainerRemoved != null)
				ItemContainerRemoved(this, new TasksListControlChildEventArgs(element as TaskItemControl));
			((IDisposable)element).Dispose();
		}

		/// <summary>
		/// Occurs when a container is added to this control.
		/// </summary>
		public event EventHandler<TasksListControlChildEventArgs> ItemContainerAdded;

		/// <summary>
		/// Occurs when a container is removed from this control.
		/// </summary>
		public event EventHandler<TasksListControlChildEventArgs> ItemContainerRemoved;

		#endregion

		#region CueBorderHeight

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty CueBorderHeightProperty =
			DependencyProperty.Register("CueBorderHeight", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0d));

		/// <summary>
		/// Gets or sets the height of the CueBorders at either ends of the TasksCanvas.
		/// </summary>
		public double CueBorderHeight
		{
			get { return (double)GetValue(CueBorderHeightProperty); }
			set { SetValue(CueBorderHeightProperty, value); }
		}
		#endregion

		#region ConnectorCueBorderVisibility

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty ConnectorCueBorderVisibilityProperty =
			DependencyProperty.Register("ConnectorCueBorderVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Gets or sets the visibility of the connector CueBorder
		/// </summary>
		public Visibility ConnectorCueBorderVisibility
		{
			get { return (Visibility)this.GetValue(ConnectorCueBorderVisibilityProperty); }
			set { this.SetValue(ConnectorCueBorderVisibilityProperty, value); }
		}

		#endregion

		#region CueBorderCanvasLeft

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty CueBorderCanvasLeftProperty =
			DependencyProperty.Register("CueBorderCanvasLeft", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0d));

		/// <summary>
		/// Gets or sets the left position of the connector CueBorder
		/// </summary>
		public double CueBorderCanvasLeft
		{
			get { return (double)this.GetValue(CueBorderCanvasLeftProperty); }
			set { this.SetValue(CueBorderCanvasLeftProperty, value); }
		}

		#endregion

		#region CueBorderCanvasTop

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty CueBorderCanvasTopProperty =
			DependencyProperty.Register("CueBorderCanvasTop", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0d));

		/// <summary>
		/// Gets or sets the top position of the connector CueBorder
		/// </summary>
		public double CueBorderCanvasTop
		{
			get { return (double)this.GetValue(CueBorderCanvasTopProperty); }
			set { this.SetValue(CueBorderCanvasTopProperty, value); }
		}

		#endregion

		#region CueBorderWidth

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty CueBorderWidthProperty =
			DependencyProperty.Register("CueBorderWidth", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0d));

		/// <summary>
		/// Gets or sets the width of the connector CueBorder
		/// </summary>
		public double CueBorderWidth
		{
			get { return (double)this.GetValue(CueBorderWidthProperty); }
			set { this.SetValue(CueBorderWidthProperty, value); }
		}
		#endregion

        #region ResizeCueVisibility

        /// <summary>
        /// Dependency Property
        /// </summary>
        public static readonly DependencyProperty ResizeCueVisibilityProperty =
            DependencyProperty.Register("ResizeCueVisibility", typeof(Visibility), typeof(TasksListControl),
            new PropertyMetadata(Visibility.Collapsed
                ));

        /// <summary>
        /// Gets the visibility for cue border for resizing connector nodes
        /// </summary>
        public Visibility ResizeCueVisibility
        {
            get { return (Visibility)GetValue(ResizeCueVisibilityProperty); }
            set { SetValue(ResizeCueVisibilityProperty, value); }
        }
        #endregion

		#region Brows To Task Cues
		#region ResizeCueBorder

		/// <summary>
		/// Gets the border instance for ResizeCue
		/// </summary>
		public Border ResizeCueBorder { get; private set; }

		private Button BrowseToTaskCueLeft { get; set; }

		private Button BrowseToTaskCueRight { get; set; }

		bool IsTemplateApplied { get; set; }
		public override void OnApplyTemplate()
		{
			this.ResizeCueBorder = this.GetTemplateChild("ResizeCueBorder") as Border;

			this.BrowseToTaskCueLeft = this.GetTemplateChild("BrowseToTaskCueLeft") as Button;
			this.BrowseToTaskCueRight = this.GetTemplateChild("BrowseToTaskCueRight") as Button;

			if (this.BrowseToTaskCueLeft != null)
			{
				this.BrowseToTaskCueLeft.Click += BrowseToTaskCue_Click;
				ToolTipService.SetToolTip(this.BrowseToTaskCueLeft, LocalizedStrings.GetLocalizedString("ScrollsToPrevHiddenTask"));
			}
			if (this.BrowseToTaskCueRight != null)
			{
				this.BrowseToTaskCueRight.Click += BrowseToTaskCue_Click;
				// The tooltips come from the localized string resources.
				ToolTipService.SetToolTip(this.BrowseToTaskCueRight, LocalizedStrings.GetLocalizedString("ScrollsToNextHiddenTask"));
			}

			IsTemplateApplied = true;
			// A bottom border requested before the template was applied was stored in these
			// fields, and is drawn now. A thickness of 0 means none was requested.
			if (this.tempBottomBorderThickness > 0) //including checking default state: tempBottomBorderThickness == 0 ? false : true
				AddBottomBorderPrivate(this.tempBottomBorderThickness, this.tempBottomBorderColor);

		}
		private double tempBottomBorderThickness;
		private System.Windows.Media.Color tempBottomBorderColor;
		public void AddBottomBorder(double bottomBorderThickness, System.Windows.Media.Color color)
		{
			// Before the template is applied the template's canvas does not exist yet, so the
			// request is stored until OnApplyTemplate.
			if (IsTemplateApplied)
				AddBottomBorderPrivate(bottomBorderThickness, color);
			else
			{
				this.tempBottomBorderColor = color;
				this.tempBottomBorderThickness = bottomBorderThickness;
			}
		}

		/// <summary>
		/// The thickness argument is not used; the border is always 1 pixel at the bottom. The
		/// border is sized to the view width and the row height, and sits behind the tasks at
		/// ZIndex -2.
		/// </summary>
		private void AddBottomBorderPrivate(double bottomBorderThickness, System.Windows.Media.Color color)
		{
			Canvas canvas = this.GetChild<Canvas>(true);
			System.Windows.Controls.Border bottomBorder = new Border();
			bottomBorder.BorderThickness = new Thickness(0, 0, 0, 1);
			bottomBorder.BorderBrush = new SolidColorBrush(color);
			Panel.SetZIndex(bottomBorder, -2);
			bottomBorder.SetBinding(FrameworkElement.WidthProperty, new Binding("ViewWidth") { Source = this });
			bottomBorder.SetBinding(FrameworkElement.HeightProperty, new Binding("Height") { Source = this });
			canvas.Children.Add(bottomBorder);
		}

		private void BrowseToTaskCue_Click(object sender, RoutedEventArgs e)
		{
			// The left cue scrolls to the previous task start before the visible start. The right
			// cue scrolls to the next task start after the visible end.
			if (sender == this.BrowseToTaskCueLeft)
				this.GanttChart.AnchorTime = _tracker.GetNextTaskStartTimeLeft(this.GanttChart.VisualStartTime);
			else
				this.GanttChart.AnchorTime = _tracker.GetNextTaskStartTimeRight(this.GanttChart.VisualEndTime); ;
			this.GanttChart.ScrollToAnchorTime();
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Selects this row's data on click, before the base handling runs.
			this.FlexyGantt.SelectItem(this.DataContext);
			base.OnMouseLeftButtonDown(e);
		}





		#region visibility of cues

		private Visibility BrowseToTaskCueRightVisibility
		{
			get { return (Visibility)GetValue(BrowseToTaskCueRightVisibilityProperty); }
			set { SetValue(BrowseToTaskCueRightVisibilityProperty, value); }
		}

		public static readonly DependencyProperty BrowseToTaskCueRightVisibilityProperty =
			DependencyProperty.Register("BrowseToTaskCueRightVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

		private Visibility BrowseToTaskCueLeftVisibility
		{
			get { return (Visibility)GetValue(BrowseToTaskCueLeftVisibilityProperty); }
			set { SetValue(BrowseToTaskCueLeftVisibilityProperty, value); }
		}

		public static readonly DependencyProperty BrowseToTaskCueLeftVisibilityProperty =
			DependencyProperty.Register("BrowseToTaskCueLeftVisibility", typeof(Visibility), typeof(TasksListControl), new PropertyMetadata(Visibility.Collapsed));

		#endregion

		#region BrowseToCueLeftProperty

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty BrowseToCueLeftProperty = DependencyProperty.Register("BrowseToCueLeft", typeof(double), typeof(TasksListControl), new PropertyMetadata(0.0));

		/// <summary>
		/// Gets or sets the position of the BrowseToCue Left
		/// </summary>
		public double BrowseToCueLeft
		{
			get { return (double)GetValue(BrowseToCueLeftProperty); }
			set { SetValue(BrowseToCueLeftProperty, value); }
		}

		#endregion

		#region BrowseToCueRightProperty

		/// <summary>
		/// Dependency Property.
		/// </summary>
		public static readonly DependencyProperty BrowseToCueRightProperty = DependencyProperty.Register("BrowseToCueRight", typeof(double), typeof(TasksListControl),
			 new PropertyMetadata(0.0));

		/// <summary>
		/// Gets or sets the position of the BrowseToCue Right
		/// </summary>
		public double BrowseToCueRight
		{
			get { return (double)GetValue(BrowseToCueRightProperty); }
			set { SetValue(BrowseToCueRightProperty, value); }
		}

		#endregion

		/// <summary>
		/// Represents a helper class that tracks task times and positions.
		/// </summary>
		private TasksPositionTracker _tracker;

		private static void CueTemplatePropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs args)
		{
			var instance = source as TasksListControl;

			if (instance.isInStandby) return;

			instance.InitBrowseToCueTracker();
		}

		private void InitBrowseToCueTracker()
		{
			// A tracker is only needed when at least one cue template is set. Any old tracker is
			// disposed before a new one replaces it.
			if (this.TaskBarBrowseToCueLeftTemplate != null || this.TaskBarBrowseToCueRightTemplate != null)
			{
				if (this._tracker != null)
					this._tracker.Dispose();

				if (this.ItemsSource != null)
				{
					if (this.IsParentTypeRow)
						this._tracker = new TasksPositionTracker(this.FlexyGantt, this.ItemsSource, this.FlexyGantt.ParentTaskStartTimeBinding);
					else this._tracker = new TasksPositionTracker(this.FlexyGantt, this.ItemsSource, this.FlexyGantt.TaskStartTimeBinding);

					//Manually refresh the state of the cues
					this.GanttChart_ViewportTimeRangeChanged(this, EventArgs.Empty);
				}
			}
			else
			{
				if (this._tracker != null)
					this._tracker.Dispose();
			}
		}

		internal bool ShouldDelayRecomputeItems()
		{
			// Without chart virtualization, or with fewer than 10 listed items, recomputing is
			// never delayed.
			if (!this.GanttChart.UseChartVirtualization || (this.ItemsSource is IList && (this.ItemsSource as IList).Count < 10))
				return false;

			Point translate = this.TranslatePoint(new Point(0, 0), this.ParentContainer);
			Point translateBottom = this.TranslatePoint(new Point(0, this.ActualHeight), this.ParentContainer);
			// Delays the recompute when the row is more than two row heights above or below the
			// parent's visible area.
			if (translateBottom.Y < this.FlexyGantt.RowHeight * -2
				|| translate.Y > this.ParentContainer.ActualHeight + this.FlexyGantt.RowHeight * 2)
			{
				return true;
			}

			return false;
		}

		private void GanttChart_ViewportTimeRangeChanged(object sender, EventArgs e)
		{
			this.UpdateBrowseToTaskCuesStates();

			this.BrowseToCueLeft = this.GanttChart.ScrollViewerElement.HorizontalOffset;
			// The right cue is placed 30 units inside the right edge of the viewport. With offset
			// 100 and viewport 500, that gives left 100 and right 570.
			this.BrowseToCueRight = this.BrowseToCueLeft + this.GanttChart.ScrollViewerElement.ViewportWidth - 30;
		}

		private void GanttChart_ViewTimeRangeChanged(object sender, EventArgs e)
		{
			// The template bindings are cleared and set again so the templates re-apply for the
			// new view time range.
			if (this.TasksListRowBackgroundTemplate != null)
			{
				this.ClearValue(TasksListRowBackgroundTemplateProperty);
				this.SetTaskBarBackgroundTemplateBinding();
			}
			if (this.TasksListRowForegroundTemplate != null)
			{
				this.ClearValue(TasksListRowForegroundTemplateProperty);
				this.SetTaskBarForegroundTemplateBinding();
			}
		}

		private void UpdateBrowseToTaskCuesStates()
		{
			// The right cue is visible only when tasks start after the visible end, and the left
			// cue only when tasks start before the visible start. Each visibility is checked
			// against the opposite side's template property.
			this.BrowseToTaskCueRightVisibility = (this.TaskBarBrowseToCueLeftTemplate != null && this._tracker != null && this._tracker.AreTasksAvailableAfter(this.GanttChart.VisualEndTime))
				? Visibility.Visible : Visibility.Collapsed;

			this.BrowseToTaskCueLeftVisibility = (this.TaskBarBrowseToCueRightTemplate != null && this._tracker != null && this._tracker.AreTasksAvailableBefore(this.GanttChart.VisualStartTime))
				? Visibility.Visible : Visibility.Collapsed;
		}

		internal void UpdateItemForCue(object item, DateTime newValue, DateTime oldValue)
		{
			if (this._tracker != null)
			{
				// Keeps the tracker's task times current after a task moves, then refreshes the
				// cues.
				this._tracker.UpdateTimes(newValue, oldValue);
				this.UpdateBrowseToTaskCuesStates();
			}
		}
		#endregion
		#endregion

		#region Schedule
		/// <summary>
		/// Gets the effective schedule with which the work times should be plotted
		/// </summary>
		/// <returns></returns>
		internal WorkTimeSchedule GetScheduleToPlotWith()
		{
			var treeItemData = (this.FlexyNodeData);
			// A resource schedule on the row's tree item takes priority over the chart's work time
			// schedule.
			if (treeItemData != null && treeItemData.TreeViewItem.ResourceSchedule != null)
				return treeItemData.TreeViewItem.ResourceSchedule;
			return this.WorkTimeSchedule;
		}

		private FlexyNodeData FlexyNodeData
		{
			get { return this.DataContext as FlexyNodeData; }
		}
		#endregion
	}

	/// <summary>
	/// Event data that carries the task container being added or removed.
	/// </summary>
	public class TasksListControlChildEventArgs : EventArgs
	{
		/// <summary>
		/// Constructs a new instance of <see cref="TasksListControlChildEventArgs"/>.
		/// </summary>
		public TasksListControlChildEventArgs(TaskItemControl taskItemControl)
		{
			this.TaskItemControl = taskItemControl;
		}

		/// <summary>
		/// Gets the child element.
		/// </summary>
		public TaskItemControl TaskItemControl { get; private set; }
	}
}
