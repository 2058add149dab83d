using System;
using System.Linq;
using MelleRa.Windows.Controls.Gantt.Model;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    /// <summary>
    /// Reads the view-model behind a chart activity and derives level, child counts and resource
    /// usage from the activity tree.
    /// </summary>
    public static class GanttActivityExtension
    {
        /// <summary>
        /// Throws InvalidCastException when the activity is not a DataBoundActivity or its
        /// DataSource is not of type T; never returns null.
        /// </summary>
        public static T GetDataSource<T>(this IActivity activity) where T : class
        {
            var dataBoundActivity = CastToDataBoundActivity(activity);

            return GetDataSourceOfType<T>(dataBoundActivity);
        }

        public static WorkViewModel GetDataSource(this IActivity activity)
        {
            return activity.GetDataSource<WorkViewModel>();
        }

        /// <summary>
        /// Источник данных активности плана (гантт РПМ); как и для IActivity, бросает
        /// InvalidCastException, если активность не DataBoundPlanActivity или источник не T.
        /// </summary>
        public static T GetDataSource<T>(this IPlanActivity activity) where T : class
        {
            if (!(activity is DataBoundPlanActivity dataBoundActivity))
            {
                throw new InvalidCastException("Данная activity не является классом DataBoundPlanActivity.");
            }

            if (!((object)dataBoundActivity.DataSource is T castedDataSource))
            {
                throw new InvalidCastException($"Не удалось получить источник данных типа '{typeof(T).Name}'.");
            }

            return castedDataSource;
        }

        public static WorkViewModel GetDataSource(this IPlanActivity activity)
        {
            return activity.GetDataSource<WorkViewModel>();
        }

        /// <summary>
        /// Узнает, является ли активность корнем подплана
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Результат проверки</returns>
        public static bool IsSubplanRoot(this IActivity activity)
        {
            return activity.GetDataSource<WorkViewModel>().IsSubPlanRoot;
        }

        /// <summary>
        /// Узнает, является ли активность частью подплана
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Результат проверки</returns>
        public static bool IsSubplanChild(this IActivity activity)
        {
            return activity.GetDataSource().IsSubplanChild;
        }

        /// <summary>
        /// Узнает, является ли активность корнем подплана и редактируемая ли она
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Результат проверки</returns>
        public static bool IsEditableAsSubplanRoot(this IActivity activity)
        {
            return activity.GetDataSource<WorkViewModel>().IsEditableAsSubplanRoot;
        }

        /// <summary>
        /// Приводит активность к типу DataBoundActivity
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Активность, приведенная к типу DataBoundActivity</returns>
        private static DataBoundActivity CastToDataBoundActivity(IActivity activity)
        {
            var dataBoundActivity = activity as DataBoundActivity;

            // The type test is made on the original activity, so a null activity also throws
            // InvalidCastException here.
            if (!(activity is DataBoundActivity))
            {
                throw new InvalidCastException("Данная activity не является классом DataBoundActivity.");
            }

            return dataBoundActivity;
        }

        /// <summary>
        /// Приводит источник данных DataBoundActivity к нужному типу
        /// </summary>
        /// <typeparam name="T">Тип источника данных</typeparam>
        /// <param name="dataBoundActivity">активность типа DataBoundActivity, 
        /// из которой нужно получить источник данных</param>
        /// <returns>Источник данных в нужном типе</returns>
        private static T GetDataSourceOfType<T>(DataBoundActivity dataBoundActivity) where T : class
        {
            var castedDataSource = dataBoundActivity.DataSource as T;

            if (castedDataSource == null)
            {
                throw new InvalidCastException($"Не удалось получить источник данных типа '{typeof(T).Name}'.");
            }

            return castedDataSource;
        }

        /// <summary>
        /// Получает утилизацию активности
        /// </summary>
        /// <param name="activity">Активность, утилизацию которой необходимо получить</param>
        /// <returns>Утилизация активности</returns>
        public static double GetResourceUsage(this IActivity activity)
        {
            if (activity.Assignments == null
                || activity.Assignments.Count == 0)
            {
                // An activity with no assignments counts as fully used, 100 percent.
                return 100;
            }

            // в работу возможно назначить только одну ROI, поэтому не важно какой индекс мы берем
            return activity.Assignments[0].AllocationUnits;
        }

        /// <summary>
        /// Вовзращает уровень активности
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Уровень активности</returns>
        public static int GetLevel(this IActivity activity)
        {
            // Level counts ancestors: a root is 0, its child 1, a grandchild 2.
            var level = 0;

            while (activity.Parent != null)
            {
                activity = activity.Parent;
                level++;
            }

            return level;
        }

        /// <summary>
        /// Возвращает общее количество дочерних активностей
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Возвращает общее количество дочерних активностей</returns>
        public static int GetTotalChildsCount(this IActivity activity)
        {
            // Counts every descendant: a node with 2 children, one of which has 3 children, gives
            // 2 + 3 = 5.
            return activity.ChildActivities.Count + activity.ChildActivities.Sum(child => child.GetTotalChildsCount());
        }

        /// <summary>
        /// Возвращает количество дочерних активностей с учетом свернутых родительских активностей
        /// </summary>
        /// <param name="activity">Активность</param>
        /// <returns>Возвращает количество дочерних активностей</returns>
        public static int GetTotalExpandedChildCount(this IActivity activity)
        {
            // A collapsed activity gives 0 even if it has children, so this counts only the rows
            // shown beneath it.
            var result = 0;

            if (activity.IsExpanded)
            {
                result = activity.ChildActivities.Count +
                         activity.ChildActivities.Sum(child => child.GetTotalExpandedChildCount());
            }

            return result;
        }
    }
}
