/*
 * Gantt chart extension helpers here pick the topmost activities from a set, save and restore how
 * rows are expanded, find siblings and activities by GUID, and control the time axis. Start time,
 * end time and view width are tied together through BaseTimeUnitWidth: changing one is followed by
 * re-applying the others, so the setters cache the computed start or end first and restore it
 * after the scale change. The scale value used by the SetChartScale overloads is BaseTimeUnitWidth
 * minus BaseTimeUnitWidthMinimum, capped at MaxChartScaleValue; GetChartScale reads that same
 * value back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleRa.Windows.Controls.Gantt;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;
using MelleRa.Windows.Controls.Gantt.View;
using Elvedex.SYRELIN.GanttControl.Extensions;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.Application.View.Extensions
{
    using GanttControl = MelleRa.Windows.Controls.Gantt.GanttControl;

    /// <summary>
    /// Класс-раширение компонета гантт
    /// </summary>
    public static class GanttControlExtension
    {
        /// <summary>
        /// Возвращает список выделенных пользователем топ-активностей
        /// </summary>
        /// <param name="gantt">Закреплённый гантт</param>
        /// <param name="selectProjectTask">Факт необходимости выбора проектной задачи</param>
        /// <returns>Список топ-выделенных активностей</returns>
        public static List<IActivity> GetTopSelectedActivities(this GanttControl gantt, bool selectProjectTask = true)
        {
            // The selectProjectTask argument is forwarded, so activities with ID 0 are left out
            // only when it is true.
            var selectedActivities = gantt.GetTopActivities(gantt.SelectedActivities.Distinct(), selectProjectTask);
            return selectedActivities;
        }

        /// <summary>
        /// Возвращает список топ-активностей для заданного списка активностей
        /// </summary>
        /// <param name="gantt">Закреплённый гантт</param>
        /// <param name="activities">Список активностей</param>
        /// <param name="selectProjectTask">Факт необходимости выбора проектной задачи</param>
        /// <returns>Список топ-активностей</returns>
        public static List<IActivity> GetTopActivities(this GanttControl gantt, IEnumerable<IActivity> activities,
            bool selectProjectTask = true)
        {
            // Holds a lazy query; nothing is enumerated until ToList below.
            IEnumerable<IActivity> selActivities;
          
            if (selectProjectTask)
            {
                // An ID of 0 marks the activity being filtered out; the ancestor test below still
                // checks against the unfiltered activities.
                selActivities = activities.Where(act => act.ID != 0);
            }
            else
            {
                selActivities = activities;
            }

            // Declared as null first so the lambda on the next line can call itself recursively.
            Predicate<IActivity> isTop = null;
            // An activity is top when none of its ancestors, up to the root, is in the input. For
            // input {A, B} with B.Parent == A, B is dropped and A is kept. The input is enumerated
            // again on every Contains call.
            isTop = act => act.Parent != null ? (!activities.Contains(act.Parent) && isTop(act.Parent)) : true;

            var selectedTopActivities
                = selActivities.Where(selectedActivity => isTop(selectedActivity)).ToList();

            return selectedTopActivities;
        }

        public static void SetChartStartTimeOnly(this GanttBase gantt, DateTime startTime)
        {
            if (startTime == gantt.GanttChart.ComputedStartTime)
            {
                return;
            }

            using (new DelayUpdates())
            {
                // Setting a new start can move the computed end, so the old end is cached and
                // restored after the shift.
                var cachedEndTime = gantt.GanttChart.ComputedEndTime;
                gantt.GanttChart.SetStartTime(startTime);

                // Restores the old end by recomputing the unit width while keeping the new start.
                gantt.SetChartEndTimeOnly(cachedEndTime);
            }
        }

        public static void SetChartEndTimeOnly(this GanttBase gantt, DateTime endTime)
        {
            using (new DelayUpdates())
            {
                // Changing the unit width can move the start, so it is cached and re-applied after
                // the width change.
                var cachedStartTime = gantt.GanttChart.ComputedStartTime;

                gantt.SetChartEndTime(endTime);
                gantt.GanttChart.SetStartTime(cachedStartTime);
            }
        }

        public static void SetChartEndTime(this GanttBase gantt, DateTime endTime)
        {
            // The end time is reached only by changing BaseTimeUnitWidth; no end time is set
            // directly.
            var newUnitWidth = gantt.GetNewEndTimeBaseUnitWidth(endTime);

            if (gantt.BaseTimeUnitWidth != newUnitWidth)
            {
                gantt.BaseTimeUnitWidth = newUnitWidth;
            }
        }

        public static double GetNewEndTimeBaseUnitWidth(this GanttBase gantt, DateTime endTime)
        {
            // The end already matches, so the current width is kept and no recomputation is done.
            if (endTime == gantt.GanttChart.ComputedEndTime)
            {
                return gantt.BaseTimeUnitWidth;
            }

            var cachedStartTime = gantt.GanttChart.ComputedStartTime;

            if (endTime > cachedStartTime)
            {
                // Converts the start-to-end span into a count of base time units for the chart's
                // current base scale.
                var baseUnitsCount = TimeComputingUtils.ConvertTimeSpanToTimeUnits(
                    gantt.GanttChart.BaseTimeScaleType, endTime - cachedStartTime);
                // Example: ViewWidth 1000 and a span of 10 base units give 100 per unit.
                double newUnitWidth = gantt.GanttChart.ViewWidth / baseUnitsCount;

                // Clamped to [BaseTimeUnitWidthMinimum, BaseTimeUnitWidthMaximum]; with limits 5
                // and 50, the 100 above becomes 50, so the requested end is not reached exactly.
                var clamppedUnitWidth = Math.Min(gantt.BaseTimeUnitWidthMaximum,
                    Math.Max(gantt.BaseTimeUnitWidthMinimum, newUnitWidth));

                return clamppedUnitWidth;
            }

            // An end at or before the start leaves the width unchanged.
            return gantt.BaseTimeUnitWidth;
        }

        public static void SetChartViewWidthOnly(this GanttBase gantt, double viewWidth)
        {
            if (viewWidth == gantt.GanttChart.ViewWidth)
            {
                return;
            }

            using (new DelayUpdates())
            {
                // Both bounds are cached because resizing the view changes which dates fit at the
                // current unit width.
                var cachedStartTime = gantt.GanttChart.ComputedStartTime;
                var cachedEndTime = gantt.GanttChart.ComputedEndTime;

                gantt.GanttChart.ViewWidth = viewWidth;
                // Re-applies the old start first, then restores the old end through the unit
                // width.
                gantt.GanttChart.SetStartTime(cachedStartTime);

                gantt.SetChartEndTimeOnly(cachedEndTime);
            }
        }

        public static void SetChartParametrs(this GanttControl gantt, DateTime startTime, DateTime endTime,
            double viewWidth)
        {
            using (new DelayUpdates())
            {
                // The order is width, then start, then end, because the end is reached by scaling
                // to the current view width from the start.
                gantt.GanttChart.ViewWidth = viewWidth;
                gantt.GanttChart.SetStartTime(startTime);
                gantt.SetChartEndTimeOnly(endTime);
                gantt.SetChartEndTimeOnly(endTime);
            }
        }

        /// <summary>
        /// Разворачивает гантт и возвращает исходное состояние группы
        /// </summary>
        /// <param name="gantt">Диаграмма Ганта для сохранения состояния</param>
        /// <returns>Исходное состояние группы</returns>
        public static Dictionary<IActivityView, bool> ExpandAndGetInfo(this GanttControl gantt)
        {
            // Snapshot of every view's expansion state, taken before ExpandAll overwrites it; pass
            // it to UnExpandGantt to restore.
            var expandInfos = gantt.ActivityViews
                .ToDictionary(act => act, act => act.IsExpanded);

            gantt.ExpandAll();

            return expandInfos;
        }

        /// <summary>
        /// Сворачивает гантт до нужного состояния
        /// </summary>
        /// <param name="gantt">Диаграмма Ганта для последующего действия</param>
        /// <param name="expandInfos">Информация для сворачивания группы</param>
        public static void UnExpandGantt(this GanttControl gantt, Dictionary<IActivityView, bool> expandInfos)
        {
            // Only views in the snapshot are reset; views added after the snapshot keep their
            // current state.
            foreach (var expandInfo in expandInfos)
            {
                expandInfo.Key.IsExpanded = expandInfo.Value;
            }
        }

        /// <summary>
        /// Получает "братьев" для указанной активности
        /// </summary>
        /// <param name="ganttControl">Компонент "Гантт"</param>
        /// <param name="activity">Целевая активность</param>
        /// <returns>Список "братьев" указанной активности</returns>
        public static IEnumerable<IActivity> GetActivityBrothers(this GanttControl ganttControl, IActivity activity)
        {
            var parentActivity = activity.Parent;

            if (parentActivity == null)
            {
                // Top-level siblings are taken from the activity views at indent level 0, not from
                // a model.
                return ganttControl.ActivityViews.Where(act => act.IndentLevel == 0).Select(act => act.Activity);
            }

            return parentActivity.ChildActivities;
        }

        public static IActivity GetActivityByGuidId(this GanttControl ganttControl, Guid guidId)
        {
            // GetDataSource throws InvalidCastException for any activity checked before a match
            // that is not a DataBoundActivity with a WorkViewModel source.
            var ganttActivityView = ganttControl.ActivityViews.FirstOrDefault(av => av.Activity.GetDataSource().GuidId == guidId);

            if (ganttActivityView != null)
            {
                return ganttActivityView.Activity;
            }

            // No view has an activity with this GUID.
            return null;
        }

        /// <summary>
        /// Получает ближайшую соседнюю активность с указанной, не входящую в исключения
        /// </summary>
        /// <param name="ganttControl">Компонент "Гантт"</param>
        /// <param name="activity">Целевая активность</param>
        /// <param name="excludedActivities">Исключения</param>
        /// <returns>Ближайшая соседняя активность с указанной, не входящая в исключения</returns>
        public static IActivity GetPrevSiblingActivity(this GanttControl ganttControl,
            IActivity activity, IEnumerable<IActivity> excludedActivities = null)
        {
            // Siblings are ordered by DisplayIndex so "previous" means the row shown above.
            var brothers = ganttControl.GetActivityBrothers(activity).OrderBy(act => act.DisplayIndex).ToList();
            var curIndex = brothers.IndexOf(activity);

            // IndexOf gives -1 when the activity is not among its siblings and 0 when it is first;
            // both give null.
            if (curIndex <= 0)
            {
                return null;
            }
            if (excludedActivities == null)
            {
                return brothers[curIndex - 1];
            }
            
            // Excluded items are matched by ID, not by reference.
            var orderedExcludedActivities = excludedActivities.OrderBy(act => act.ID).ToList();

            // Walks upward. Example: siblings [A, B, C], activity C and excluded {B}: B is skipped
            // and A is returned.
            for (int ind = curIndex - 1; ind >= 0; --ind)
            {
                var prevSibling = brothers[ind];

                if (orderedExcludedActivities
                    .All(excludedItem => excludedItem.ID != prevSibling.ID))
                {
                    return prevSibling;
                }
            }

            // Every earlier sibling is excluded.
            return null;
        }

        public static void SetChartScale(this GanttBase ganttControl, double value)
        {
            // Clamps to [0, MaxChartScaleValue]. With minimum 2 and maximum 42, input 50 becomes
            // 40 (width 42) and input -3 becomes 0 (width 2).
            double normalizedValue = value < 0.0 ? 0.0 : Math.Min(value, ganttControl.MaxChartScaleValue());

            ganttControl.BaseTimeUnitWidth = ganttControl.BaseTimeUnitWidthMinimum + normalizedValue;
        }

        public static void SetChartScale(this GanttBase ganttControl, GanttChartScaleMode scaleMode,
            GanttChartScaleItemSize itemSize = GanttChartScaleItemSize.Small)
        {
            var scaleValue = GetScaleValue(ganttControl, scaleMode);

            // For Weeks the plain value is applied here and then applied again below with the step
            // added.
            if (scaleMode == GanttChartScaleMode.Weeks)
            {
                SetChartScale(ganttControl, scaleValue);
            }

            // The step comes from the enum member after scaleMode; a value GetScaleValue does not
            // list yields 0.
            var nextLevelStepDouble = GetScaleValue(ganttControl, scaleMode + 1);

            // Example: base 10, next level 30 and an itemSize that casts to 1 give 10 + 1 * 10 =
            // 20.
            var scaleValueWithStep = scaleValue + (int)itemSize * (nextLevelStepDouble / 3);

            SetChartScale(ganttControl, scaleValueWithStep);
        }

        public static double MaxChartScaleValue(this GanttBase ganttControl)
        {
            return ganttControl.BaseTimeUnitWidthMaximum - ganttControl.BaseTimeUnitWidthMinimum;
        }

        private static double GetScaleValue(GanttBase ganttControl, GanttChartScaleMode scaleMode)
        {
            // The full scale range; each mode takes a share of it. With a range of 104, Quarters
            // gives 2, Months about 8.67, Weeks 104.
            var maxScaleValue = ganttControl.BaseTimeUnitWidthMaximum - ganttControl.BaseTimeUnitWidthMinimum;

            switch (scaleMode)
            {
                case GanttChartScaleMode.Years:
                    return 0.0;

                case GanttChartScaleMode.Quarters:
                    return maxScaleValue / 52;

                case GanttChartScaleMode.Months:
                    return maxScaleValue / 12;

                case GanttChartScaleMode.Weeks:
                    return maxScaleValue;

                default:
                    return 0.0;
            }
        }

        public static void ScaleToFitDatesOnVisibleView(this GanttBase ganttControl,
            DateTime startTime, DateTime endTime, double endTimeOverLappin)
        {
            TimeSpan difference = endTime - startTime;

            // A reversed range falls back to a 20-day span.
            if (difference.Ticks < 0)
            {
                difference = TimeSpan.FromDays(20);
            }

            double ganttControlWidth = ganttControl.GanttChart.ActualWidth;

            // A chart that is not laid out yet has no width to divide by, so nothing is changed.
            if (Math.Abs(ganttControlWidth) < 0.001)
            {
                return;
            }

            double deltaW = ganttControl.GanttChart.ViewWidth / ganttControlWidth;
            // Example: 10 days, ViewWidth 2000, ActualWidth 1000 and an overlap of 1.1 give a
            // 22-day span.
            difference = TimeSpan.FromTicks((long)(difference.Ticks * deltaW * endTimeOverLappin));

            if (difference.Ticks == 0)
            {
                return;
            }

            var endTimeToShow = startTime;

            try
            {
                // Adding past the last representable date throws, so the end is clamped to
                // DateTime.MaxValue instead.
                endTimeToShow += difference;
            }
            catch (ArgumentOutOfRangeException)
            {
                endTimeToShow = DateTime.MaxValue;
            }

            var startTimeToShow = startTime;

            ganttControl.GanttChart.SetStartTime(startTimeToShow);
            ganttControl.GanttChart.TrySetEndTime(endTimeToShow);

            // The current unit width is multiplied by the ratio of visible width to the pixel span of
            // the dates, so that span fills the visible area.
            double newBaseTimeUnitWidth = ganttControl.BaseTimeUnitWidth * ganttControl.GanttChart.ActualWidth /
                                          (ganttControl.GanttChart.ConvertTimeToX(endTimeToShow) -
                                           ganttControl.GanttChart.ConvertTimeToX(startTimeToShow));

            // Converted to a scale value relative to the minimum; SetChartScale then clamps it to
            // the allowed range.
            ganttControl.SetChartScale(newBaseTimeUnitWidth - ganttControl.BaseTimeUnitWidthMinimum);
            // Scrolls so the requested start date is at the anchor position.
            ganttControl.GanttChart.AnchorTime = startTimeToShow;
            ganttControl.GanttChart.ScrollToAnchorTime();
        }

        public static double GetCloseChartScale(this GanttBase ganttControl, GanttChartScaleMode scaleMode,
            GanttChartScaleItemSize itemSize = GanttChartScaleItemSize.Small)
        {
            // Same computation as SetChartScale for a mode, but the value is only returned, not
            // applied.
            var scaleValue = GetScaleValue(ganttControl, scaleMode);

            if (scaleMode == GanttChartScaleMode.Weeks)
            {
                // Weeks returns the plain value with no step added.
                return scaleValue;
            }

            var nextLevelStepDouble = GetScaleValue(ganttControl, scaleMode + 1);

            var scaleValueWithStep = scaleValue + (int)itemSize * (nextLevelStepDouble / 3);

            return scaleValueWithStep;
        }

        public static double GetChartScale(this GanttBase ganttControl)
        {
            // Inverse of SetChartScale(double): a width at the minimum reads as 0.
            var scaleValue = ganttControl.BaseTimeUnitWidth - ganttControl.BaseTimeUnitWidthMinimum;

            return scaleValue;
        }
    }
}
