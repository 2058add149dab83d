using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Elvedex.SYRELIN.Application.View.Extensions;
using Elvedex.SYRELIN.GanttControl.Extensions;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.GanttControl.Models.Addings;
using Elvedex.SYRELIN.GanttControl.Tools;
using MelleRa.Windows.Controls.Gantt;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GanttView;
using Telerik.Windows.Controls.Scheduling;
using ColumnDefinition = Telerik.Windows.Controls.GanttView.ColumnDefinition;

namespace Elvedex.SYRELIN.Application.View.PlanGantt
{
    /// <summary>
    /// Гантт плана (РПМ): таблица работ и диаграмма над моделью плана, которая приходит в
    /// DataContext. Выделение, вставка и удаление работ идут через модель; масштаб задаётся
    /// шириной базовой единицы времени (часа), как у гантта загрузки ресурсов.
    /// </summary>
    public class SyrelinGanttControl : RadGanttView
    {
        private static readonly TimeSpan BaseTimeUnit = TimeSpan.FromHours(1);

        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register(nameof(BaseTimeUnitWidth), typeof(double), typeof(SyrelinGanttControl), new PropertyMetadata(25d, OnBaseTimeUnitWidthChanged));

        /// <summary>
        /// Колонки финансового контура: скрываются, когда контур выключен или финансы не видны
        /// пользователю.
        /// </summary>
        public static readonly HashSet<PlanColumnType> FinancialContourColumnTypes = new HashSet<PlanColumnType>
        {
            PlanColumnType.Cost,
            PlanColumnType.RealCost,
            PlanColumnType.ManualCost,
            PlanColumnType.RealManualCost,
            PlanColumnType.RealExpenditure,
            PlanColumnType.Budget,
            PlanColumnType.PlannedValue,
            PlanColumnType.EarnedValue,
            PlanColumnType.CostVariance,
            PlanColumnType.CostPerformanceIndex,
            PlanColumnType.ScheduleVariance,
            PlanColumnType.SchedulePerformanceIndex
        };

        private IPlanGanttModel _subscribedModel;

        public SyrelinGanttControl()
        {
            SelectedItems.CollectionChanged += OnSelectedItemsChanged;
            DataContextChanged += (sender, args) => SubscribeToGanttModelEvents();
        }

        /// <summary>
        /// Меняется выделение работ.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// Изменился масштаб диаграммы.
        /// </summary>
        public event ZoomedEventHandler Zoomed;

        /// <summary>
        /// Работы добавлены в модель или удалены из неё (на любом уровне).
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> GanttActivitiesCollectionChanged;

        /// <summary>
        /// Модель плана (DataContext гантта).
        /// </summary>
        public IPlanGanttModel GanttModel => DataContext as IPlanGanttModel;

        public RadGanttView GanttView => this;

        /// <summary>
        /// Ширина в пикселях одного часа диаграммы.
        /// </summary>
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        public IPlanActivity SelectedActivity
        {
            get { return SelectedItem as IPlanActivity; }
            set
            {
                SelectedItem = value;
                SelectedItems.Clear();
                if (value != null)
                {
                    SelectedItems.Add(value);
                }
            }
        }

        public IEnumerable<IPlanActivity> SelectedActivities => SelectedItems.OfType<IPlanActivity>();

        /// <summary>
        /// Масштаб диаграммы: сколько времени приходится на пиксель.
        /// </summary>
        public void UpdateChartPixelLength(TimeSpan pixelLength)
        {
            if (pixelLength <= TimeSpan.Zero)
            {
                return;
            }

            BaseTimeUnitWidth = (double)BaseTimeUnit.Ticks / pixelLength.Ticks;
        }

        public void ExpandAll()
        {
            if (GanttModel == null)
            {
                return;
            }

            foreach (IPlanActivity activity in GanttModel.AllActivities.Where(act => act.ChildActivities?.Count > 0))
            {
                activity.IsExpanded = true;
            }
        }

        /// <summary>
        /// Добавляет в модель работу под родителя (нет родителя — под строку проекта или в корень) на
        /// позицию index (меньше нуля — в конец).
        /// </summary>
        public IPlanActivity InsertNewItemInParent(IPlanActivityBoundObject item, IPlanActivity parentActivity = null, int index = -1)
        {
            return ((DataBoundPlanGantt)GanttModel).InsertNewItemInParent(item, parentActivity, index, true);
        }

        /// <summary>
        /// Удаляет активности из модели и из выделения.
        /// </summary>
        public void OnDeleteItem(IEnumerable<IPlanActivity> activities)
        {
            foreach (IPlanActivity activity in activities.ToList())
            {
                SelectedItems.Remove(activity);
                if (SelectedItem == activity)
                {
                    SelectedItem = null;
                }

                GanttModel.RemoveActivity(activity);
            }
        }

        /// <summary>
        /// Выделяет работу по её идентификатору и прокручивает к ней; неизвестный идентификатор
        /// снимает выделение.
        /// </summary>
        public void SelectTaskByGuid(Guid workGuid)
        {
            IPlanActivity activity = GanttModel?.AllActivities
                .FirstOrDefault(act => (act as DataBoundPlanActivity)?.DataSource is ViewModel.WorkViewModel work && work.GuidId == workGuid);
            SelectedActivity = activity;
            if (activity != null)
            {
                ScrollingService.ScrollIntoView(activity);
            }
        }

        public void ScrollToPlanStart()
        {
            IPlanActivity project = GanttModel?.ProjectActivity;
            if (project != null)
            {
                ScrollingService.ScrollIntoView(project);
            }
        }

        /// <summary>
        /// Работу можно сделать дочерней к строке над ней (того же уровня), если её длительность
        /// укладывается в допустимую длительность той строки.
        /// </summary>
        public bool CanIndent(IPlanActivity activity)
        {
            if (activity == null || activity.IsProjectActivity)
            {
                return false;
            }

            IPlanActivity parent = this.GetPrevSiblingActivity(activity);
            if (parent == null)
            {
                return false;
            }

            parent.RecalcTimeConstraints(false);
            return activity.Duration <= parent.MaxDuration;
        }

        /// <summary>
        /// Пересчитывает диапазон дат модели по срокам работ; диаграмма получает его через
        /// OnDateRangeChanged.
        /// </summary>
        public void SynchronizeStartTimes()
        {
            GanttModel?.UpdateDateRange();
        }

        /// <summary>
        /// Подписывает гантт на сворачивание, разворачивание, удаление и диапазон дат текущей
        /// модели (от прежней модели отписывает).
        /// </summary>
        public void SubscribeToGanttModelEvents()
        {
            if (_subscribedModel != null)
            {
                _subscribedModel.OnExpandActivity -= OnModelExpandActivity;
                _subscribedModel.OnCollapseActivity -= OnModelCollapseActivity;
                _subscribedModel.OnDateRangeChanged -= OnModelDateRangeChanged;
                _subscribedModel.ActivityRemoved -= OnModelActivityRemoved;
                _subscribedModel.Activities.CollectionChanged -= OnModelActivitiesChanged;
                _subscribedModel.Activities.ChildCollectionChanged -= OnModelActivitiesChanged;
            }

            _subscribedModel = GanttModel;
            if (_subscribedModel != null)
            {
                _subscribedModel.OnExpandActivity += OnModelExpandActivity;
                _subscribedModel.OnCollapseActivity += OnModelCollapseActivity;
                _subscribedModel.OnDateRangeChanged += OnModelDateRangeChanged;
                _subscribedModel.ActivityRemoved += OnModelActivityRemoved;
                _subscribedModel.Activities.CollectionChanged += OnModelActivitiesChanged;
                _subscribedModel.Activities.ChildCollectionChanged += OnModelActivitiesChanged;
            }
        }

        /// <summary>
        /// Перерисовывает колонку таблицы, скрывая (false) или показывая (true) её.
        /// </summary>
        public async Task UpdateTableColumnAsync(ColumnDefinition column, bool isVisible = true)
        {
            if (column == null)
            {
                return;
            }

            await Dispatcher.InvokeAsync(() =>
            {
                if (isVisible)
                {
                    this.Show(column);
                }
                else
                {
                    this.Hide(column);
                }
            }, DispatcherPriority.Render);
        }

        private static void OnBaseTimeUnitWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gantt = (SyrelinGanttControl)d;
            gantt.Zoomed?.Invoke(gantt, new ZoomedEventArgs((double)e.NewValue > (double)e.OldValue));
        }

        private void OnModelExpandActivity(IPlanActivity activity)
        {
            if (activity != null)
            {
                activity.IsExpanded = true;
            }
        }

        private void OnModelCollapseActivity(IPlanActivity activity)
        {
            if (activity != null)
            {
                activity.IsExpanded = false;
            }
        }

        private void OnModelDateRangeChanged(VisibleRange range)
        {
            if (range != null)
            {
                VisibleRange = range;
            }
        }

        private void OnModelActivitiesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            GanttActivitiesCollectionChanged?.Invoke(this, e);
        }

        private void OnModelActivityRemoved(object sender, ActivityEventArgs e)
        {
            SelectedItems.Remove(e.Activity);
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (SelectedItem == null || !SelectedItems.Contains(SelectedItem))
            {
                SelectedItem = SelectedItems.LastOrDefault();
            }

            IList removed = e.OldItems ?? new List<object>();
            IList added = e.NewItems ?? new List<object>();
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
        }
    }
}
