using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.GanttControl.Extensions;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Elvedex.SYRELIN.GanttControl.Models;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    /// <summary>
    /// Класс-расширение компонента РПМ гантт
    /// </summary>
    public static class SyrelinGanttControlExtension
    {
        /// <summary>
        /// Возвращает список выделенных пользователем топ-активностей
        /// </summary>
        /// <param name="gantt">РПМ-гантт</param>
        /// <param name="selectProjectTask">Факт необходимости выбора проектной задачи</param>
        /// <returns>Список топ-выделенных активностей</returns>
        public static List<IPlanActivity> GetTopSelectedActivities(this SyrelinGanttControl gantt,
            bool selectProjectTask = true)
        {
            // The selectProjectTask argument is forwarded, so activities with Id 0 are dropped
            // only when it is true.
            return GetTopActivities(gantt, gantt.SelectedActivities.Distinct(), selectProjectTask);
        }

        /// <summary>
        /// Возвращает список топ-активностей для заданного списка активностей
        /// </summary>
        /// <param name="gantt">РПМ-гантт</param>
        /// <param name="activities">Список активностей</param>
        /// <param name="selectProjectTask">Факт необходимости выбора проектной задачи</param>
        /// <returns>Список топ-активностей</returns>
        public static List<IPlanActivity> GetTopActivities(this SyrelinGanttControl gantt,
            IEnumerable<IPlanActivity> activities, bool selectProjectTask = true)
        {
            // An activity counts as top when none of its ancestors, at any depth, is in the given
            // list; an activity with no parent is always top.
            bool isTop(IPlanActivity act)
            {
                return act.Parent == null
                           ? true
                           : !activities.Contains(act.Parent)
                             && isTop(act.Parent);
            }

            // With selectProjectTask true, activities with Id 0 are filtered out before the top
            // check; the list passed in is still used for the ancestor test.
            var selectedTopActivities
                = (selectProjectTask
                          ? activities.Where(act => act.Id != 0)
                          : activities)
                    .Where(selectedActivity => isTop(selectedActivity))
                    .ToList();

            return selectedTopActivities;
        }

        /// <summary>
        /// Разворачивает гантт и возвращает исходное состояние группы
        /// </summary>
        /// <param name="gantt">РПМ-гантт</param>
        /// <returns>Исходное состояние группы</returns>
        public static Dictionary<int, bool> ExpandAndGetInfo(this SyrelinGanttControl gantt)
        {
            // ToDictionary throws on a duplicate Id, so every activity in the model must have a
            // unique Id.
            var expandInfos = gantt.GanttModel.AllActivities
                .ToDictionary(act => act.Id, act => act.IsExpanded);

            // The states are captured before expanding, so the dictionary holds the rows as they
            // were and can be passed to UnExpandGantt.
            gantt.ExpandAll();

            return expandInfos;
        }

        /// <summary>
        /// Сворачивает гантт до нужного состояния
        /// </summary>
        /// <param name="gantt">РПМ-гантт</param>
        /// <param name="expandInfos">Информация для сворачивания группы</param>
        public static void UnExpandGantt(this SyrelinGanttControl gantt, Dictionary<int, bool> expandInfos)
        {
            foreach (var expandInfo in expandInfos)
            {
                // Ids that no longer resolve to an activity, for example after a delete, are
                // skipped rather than failing the restore.
                var activity = gantt.GanttModel[expandInfo.Key];

                if (activity != null)
                {
                    activity.IsExpanded = expandInfo.Value;
                }
            }
        }

        /// <summary>
        /// Получает «братьев» для указанной активности
        /// </summary>
        /// <param name="ganttControl">Компонент «Гантт»</param>
        /// <param name="activity">Целевая активность</param>
        /// <returns>Список «братьев» указанной активности</returns>
        public static IEnumerable<IPlanActivity> GetActivityBrothers(this SyrelinGanttControl ganttControl,
            IPlanActivity activity)
        {
            var parentActivity = activity.Parent;

            if (parentActivity == null)
            {
                // Top-level rows have no Parent, so their siblings are the children of the model's
                // project activity.
                return ganttControl.GanttModel.ProjectActivity.ChildActivities;
            }

            return parentActivity.ChildActivities;
        }

        public static IPlanActivity GetActivityByGuidId(this SyrelinGanttControl ganttControl, Guid guidId)
        {
            // Every activity must carry a WorkViewModel data source, or GetDataSource throws
            // before the match is found; returns null when no Guid matches.
            return ganttControl.GanttModel.AllActivities.FirstOrDefault(av => av.GetDataSource().GuidId == guidId);
        }

        /// <summary>
        /// Выделяет все активности гантта
        /// </summary>
        /// <param name="ganttControl">Компонент "Гантт"</param>
        public static void SelectAllActivities(this SyrelinGanttControl ganttControl)
        {
            // Selection is replaced, not extended; the project activity itself is never selected.
            ganttControl.SelectedItems.Clear();

            // ToList takes a snapshot so that adding to SelectedItems does not change the sequence
            // being enumerated.
            foreach (IPlanActivity activity in ganttControl.GanttModel.AllActivities
                .Where(av => !av.IsProjectActivity).ToList())
            {
                ganttControl.SelectedItems.Add(activity);
            }
        }

        /// <summary>
        /// Получает ближайшую соседнюю активность с указанной, не входящую в исключения
        /// </summary>
        /// <param name="ganttControl">Компонент «Гантт»</param>
        /// <param name="activity">Целевая активность</param>
        /// <param name="excludedActivities">Исключения</param>
        /// <returns>Ближайшая соседняя активность с указанной, не входящая в исключения</returns>
        public static IPlanActivity GetPrevSiblingActivity(this SyrelinGanttControl ganttControl,
            IPlanActivity activity, IEnumerable<IPlanActivity> excludedActivities = null)
        {
            // Siblings are ordered by DisplayIndex so that "previous" means the row shown above,
            // not the order of the collection.
            var brothers = ganttControl.GetActivityBrothers(activity)
                .OrderBy(act => act.DisplayIndex).ToList();
            var curIndex = brothers.IndexOf(activity);

            // -1 means the activity is not among its siblings and 0 means it is first; both give
            // null.
            if (curIndex <= 0)
            {
                return null;
            }
            else if (excludedActivities == null)
            {
                return brothers[curIndex - 1];
            }
            else
            {
                // Exclusions are matched by Id, not by reference; the sort does not change the
                // result of All.
                var orderedExcludedActivities = excludedActivities.OrderBy(act => act.Id).ToList();

                // Walks upward from the nearest row above and returns the first sibling whose Id
                // is not excluded, or null if all are.
                for (int ind = curIndex - 1; ind >= 0; --ind)
                {
                    var prevSibling = brothers[ind];

                    if (orderedExcludedActivities
                        .All(excludedItem => excludedItem.Id != prevSibling.Id))
                    {
                        return prevSibling;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Возвращает колонку гантта по гуиду
        /// </summary>
        /// <param name="gantt">Гантт</param>
        /// <param name="guid">Гуид искомой колонки</param>
        /// <returns>Колонка</returns>
        public static ColumnDefinitionBase GetColumnByGuid(this Telerik.Windows.Controls.RadGanttView gantt, Guid guid)
        {
            return gantt.Columns.FirstOrDefault(column => column.GetColumnGuid() == guid);
        }
    }
}
