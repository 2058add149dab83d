/*
 * Adds WPF bindings to each Gantt task bar when it loads, and pushes the bound values into the
 * WorkViewModel behind that bar. The bindings set no Source, so they resolve against the bar's
 * DataContext, which must expose an Activity property. They fill either the bar's own properties
 * or the dependency properties declared here, which are registered with GanttTaskItemBar as owner
 * so they can be set on any task bar. When one of those declared properties changes, its callback
 * finds the bar's WorkViewModel and copies the new value onto it, so data flows one way: activity,
 * binding, bar property, callback, view model. The GetWork overloads return null when the activity
 * is not a DataBoundActivity or its DataSource is not a WorkViewModel, and then the callbacks
 * change nothing.
 */
namespace Elvedex.SYRELIN.Application.View
{
    using Elvedex.SYRELIN.Application.ViewModel;
    using MelleRa.Windows.Controls.Gantt.Model;
    using MelleRa.Windows.Controls.Gantt.View;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Расширение для поддержки биндингов TaskBar
    /// </summary>
    public static class GanttTaskBarExtentions
    {
        /// <summary>
        /// Объект представляет полезную (cumulative) трудоемкость работ
        /// </summary>
        public static DependencyProperty CumulativeEffortProperty = DependencyProperty.Register(
            "CumulativeEffort",
            typeof(TimeSpan),
            typeof(GanttTaskItemBar),
            new FrameworkPropertyMetadata(OnTaskBarCumulativeEffortChanged));

        /// <summary>
        /// Список дочерних работ
        /// </summary>
        public static DependencyProperty ChildActivitiesProperty = DependencyProperty.Register(
            "ChildActivities",
            typeof(ActivitiesCollection),
            typeof(GanttTaskItemBar),
            new FrameworkPropertyMetadata(OnTaskBarChildActivitiesChanged));

        /// <summary>
        /// Родительская работа
        /// </summary>
        public static DependencyProperty ParentActivityProperty = DependencyProperty.Register(
            "ParentActivity",
            typeof(IActivity),
            typeof(GanttTaskItemBar),
            new FrameworkPropertyMetadata(OnParentActivityChange));

        /// <summary>
        /// Объект отображает свернута или развернута строка
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(GanttTaskItemBar),
            new FrameworkPropertyMetadata(OnTaskBarIsExpandedChanged));

        /// <summary>
        /// Событие добавлено Taskbar
        /// </summary>
        /// <param name="sender">Объект, подписанный на событие</param>
        /// <param name="args">Аргументы события</param>
        public static void OnGanttTaskBarLoaded(object sender, RoutedEventArgs args)
        {
            // The signature fits a routed Loaded handler; a sender of any other type yields null
            // here and nothing is bound.
            var taskBar = sender as GanttTaskItemBar;
            if (taskBar != null)
            {
                // WPF can raise Loaded more than once for the same bar, but SetBinding replaces
                // any binding already on a property, so repeat loads do not stack bindings.
                CreateIsProgressPercentReadOnlyBinding(taskBar);
                CreateProgressPercentBinding(taskBar);
                CreateIsReadOnlyBinding(taskBar);
                CreateCumulativeEffortBinding(taskBar);
                // The parent binding feeds ParentActivityProperty, whose change callback updates
                // the view model's ParentTask.
                CreateParentBinding(taskBar);
            }
        }

        /// <summary>
        /// Событие измененения цеходп работы
        /// </summary>
        /// <param name="sender">Объект, подписанный на событие</param>
        /// <param name="args">Аргументы события</param>
        private static void OnTaskBarChildActivitiesChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                // The sender is the bar the property was set on; if that bar has no data-bound
                // work behind it, the change is ignored.
                var work = GetWork(sender as GanttTaskItemBar);
                if (work != null)
                {
                    // The collection is passed to GetWorks as a sequence of IActivity. A null
                    // NewValue makes Select throw, so the catch leaves ChildTasks as it was.
                    // ToList fixes the mapped list now instead of re-running the lazy Select on
                    // each read. Children that are not data-bound become null entries: three
                    // children with one plain activity give a three-item list with one null.
                    work.ChildTasks = GetWorks(args.NewValue as ActivitiesCollection).ToList();
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Событие измененения цеходп работы
        /// </summary>
        /// <param name="sender">Объект, подписанный на событие</param>
        /// <param name="args">Аргументы события</param>
        private static void OnTaskBarCumulativeEffortChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var work = GetWork(sender as GanttTaskItemBar);
                if (work != null)
                {
                    // The property is a TimeSpan, so an unbound bar reports TimeSpan.Zero rather
                    // than null and the cast succeeds.
                    work.CumulativeEffort = (TimeSpan)args.NewValue;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Событие измененения цеходп работы
        /// </summary>
        /// <param name="sender">Объект, подписанный на событие</param>
        /// <param name="e">Аргументы события</param>
        private static void OnParentActivityChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var work = GetWork(sender as GanttTaskItemBar);
                if (work != null)
                {
                    // A null parent or one without a WorkViewModel source gives null, which clears
                    // ParentTask instead of leaving the old parent in place.
                    work.ParentTask = GetWork(e.NewValue as IActivity);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Событие измененения состояния
        /// </summary>
        /// <param name="sender">Объект, подписанный на событие</param>
        /// <param name="args">Аргументы события</param>
        private static void OnTaskBarIsExpandedChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            try
            {
                var work = GetWork(sender as GanttTaskItemBar);
                if (work != null)
                {
                    // The value is copied only when this property changes; CreateIsExpandedBinding
                    // is what links it to Activity.IsExpanded.
                    work.IsExpanded = (bool)args.NewValue;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Формирование биндинга - IsComplitePercentReadOnly
        /// </summary>
        /// <param name="taskBar">Бар работы</param>
        private static void CreateIsProgressPercentReadOnlyBinding(GanttTaskItemBar taskBar)
        {
            // UpdateSourceTrigger affects only updates from target to source, so with OneWay the
            // bar just follows the source's change notifications.
            var bidingIsComplitePercentReadOnly = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.DataSource.IsComplitePercentReadOnly")
            };
            // Binds the library's own read-only-progress property, so the percentage can be locked
            // per work item from its data source.
            taskBar.SetBinding(GanttTaskItemBar.IsProgressPercentReadOnlyProperty, bidingIsComplitePercentReadOnly);
        }
        
        /// <summary>
        /// Формирование биндинга - ComplitePercent
        /// </summary>
        /// <param name="taskBar">Бар работы</param>
        private static void CreateProgressPercentBinding(GanttTaskItemBar taskBar)
        {
            var bidingComplitePercent = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.DataSource.ComplitePercent")
            };
            // Progress shown on the bar follows the data source's completion percentage.
            taskBar.SetBinding(GanttTaskItemBar.ProgressPercentProperty, bidingComplitePercent);
        }

        /// <summary>
        /// Формирование биндинга состояния работы
        /// </summary>
        /// <param name="taskBar">Бар работы</param>
        private static void CreateIsExpandedBinding(GanttTaskItemBar taskBar)
        {
            var bidingActivity = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.IsExpanded")
            };
            // Once bound, every change of Activity.IsExpanded reaches OnTaskBarIsExpandedChanged
            // and from there the work's IsExpanded.
            taskBar.SetBinding(IsExpandedProperty, bidingActivity);
        }

        /// <summary>
        /// Формирование биндинга - Доступна ли работа для редактирования
        /// </summary>
        /// <param name="taskBar">Работа</param>
        private static void CreateIsReadOnlyBinding(GanttTaskItemBar taskBar)
        {
            var bidingActivity = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.DataSource.IsReadOnly")
            };
            // Edit permission on the bar comes from the data source rather than from the activity
            // wrapper.
            taskBar.SetBinding(GanttTaskItemBar.IsReadOnlyProperty, bidingActivity);
        }

        /// <summary>
        /// Формирование биндинга - кумулятивная продоолжительность работы
        /// </summary>
        /// <param name="taskBar">Работа</param>
        private static void CreateCumulativeEffortBinding(GanttTaskItemBar taskBar)
        {
            var biding = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.CumulativeEffort")
            };
            // Binds the activity's CumulativeEffort to the property declared here, so its change
            // callback can pass the value to the view model.
            taskBar.SetBinding(CumulativeEffortProperty, biding);
        }

        /// <summary>
        /// Формирование биндинга - дочерние работы
        /// </summary>
        /// <param name="taskBar">Работа</param>
        private static void CreateChildActivitiesBinding(GanttTaskItemBar taskBar)
        {
            var biding = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.ChildActivities")
            };
            // This binding fires only when the ChildActivities property is replaced, not when
            // items are added to or removed from the collection.
            taskBar.SetBinding(ChildActivitiesProperty, biding);

            // Covers changes inside the collection that the binding misses. This line runs outside
            // any try, so ActivityView, its Activity and ChildActivities must all be non-null
            // here. The subscription is tied to the collection object present now; a collection
            // assigned later is not watched.
            taskBar.ActivityView.Activity.ChildActivities.CollectionChanged += delegate(object o, NotifyCollectionChangedEventArgs args2)
            {
                // Exceptions raised while rebuilding the list are discarded, so a failed rebuild
                // leaves ChildTasks as it was.
                try
                {
                    var work = GetWork(taskBar);
                    if (work != null)
                    {
                        // Any add, remove or reset rebuilds the whole ChildTasks list from the
                        // bar's current children instead of applying the single change.
                        work.ChildTasks = GetWorks(taskBar.ActivityView.Activity.ChildActivities).ToList();
                    }
                }
                catch (Exception)
                {
                }
            };
        }

        /// <summary>
        /// Формирование биндинга - родительская работа
        /// </summary>
        /// <param name="taskBar">Работа</param>
        private static void CreateParentBinding(GanttTaskItemBar taskBar)
        {
            var biding = new Binding
            {
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Path = new PropertyPath("Activity.Parent")
            };
            // When Activity.Parent changes, OnParentActivityChange maps the new parent to its
            // WorkViewModel.
            taskBar.SetBinding(ParentActivityProperty, biding);
        }

        /// <summary>
        /// Получение работ из списка активностей для представления
        /// </summary>
        /// <param name="activities">Список активностей</param>
        /// <returns>Список работ</returns>
        private static IEnumerable<WorkViewModel> GetWorks(IEnumerable<IActivity> activities)
        {
            // The result is lazy: every enumeration calls GetWork again for each activity, and
            // callers call ToList to fix the result.
            return activities.Select(activity => GetWork(activity));
        }

        /// <summary>
        /// Получение работы из вью TaskBar
        /// </summary>
        /// <param name="taskBar">Объект TaskBar</param>
        /// <returns>Работа</returns>
        private static WorkViewModel GetWork(GanttTaskItemBar taskBar)
        {
            // A non-null bar must have a non-null ActivityView, otherwise this throws; the callers
            // run it inside try blocks.
            return taskBar == null ? null : GetWork(taskBar.ActivityView.Activity);
        }

        /// <summary>
        /// Получение объекта работы из активности
        /// </summary>
        /// <param name="activity">Объект активности</param>
        /// <returns>Работа</returns>
        private static WorkViewModel GetWork(IActivity activity)
        {
            // Only DataBoundActivity carries a DataSource; other IActivity kinds and null fall
            // through to null.
            var dataBoundActivity = activity as DataBoundActivity;
            // A DataSource of another type also gives null, so callers cannot tell a missing
            // source from a foreign one.
            return dataBoundActivity != null ? dataBoundActivity.DataSource as WorkViewModel : null;
        }
    }
}
