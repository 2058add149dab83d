/*
 * Holds every display option of the plan chart window as XML-serializable properties and moves
 * them to and from the shared PlanSettings.Default store. GetCurrent copies the store into a new
 * instance, which Layout keeps and turns into XML through its Data property under the root element
 * LayoutInfo. ApplyCurrent writes an instance's values back into the store and saves it.
 * ApplyDefault touches only the store: it resets it to its defaults, keeps the stored column
 * defaults, and saves. Because all three methods work on the same PlanSettings.Default, the last
 * one to run decides what the store holds and what Save persists.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Properties;

namespace Elvedex.SYRELIN.Data.Models.Layouts
{
    /// <summary>
    /// Представляет информацию о представлении графика плана
    /// </summary>
    [Serializable]
    [XmlRoot("LayoutInfo")]
    public class PlanLayoutInfo : LayoutInfo
    {
        #region Props

        /// <summary>
        /// Отображается ли нагрузка на ресурсы
        /// </summary>
        [XmlElement("ShowResourceLoad")]
        public bool ShowResourceLoad { get; set; }

        /// <summary>
        /// Отображается ли путь критических работ
        /// </summary>
        [XmlElement("ShowCriticalPath")]
        public bool ShowCriticalPath { get; set; }

        /// <summary>
        /// Отображается ли состояние выполнения работ
        /// </summary>
        [XmlElement("ShowTasksExecution")]
        public bool ShowTasksExecution { get; set; }

        /// <summary>
        /// Отображается ли агрегированный объём работ
        /// </summary>
        [XmlElement("ShowSummaryWork")]
        public bool ShowSummaryWork { get; set; }

        /// <summary>
        /// Отображаются ли завершённые работы
        /// </summary>
        [XmlElement("ShowCompletedTasks")]
        public bool ShowCompletedTasks { get; set; }

        /// <summary>
        /// Отображается ли лента инструментов
        /// </summary>
        [XmlElement("ShowRibbon")]
        public bool ShowRibbon { get; set; }

        /// <summary>
        /// Процентное отношение диараграммы Ганта к таблице
        /// </summary>
        [XmlElement("GanttTableRatio")]
        public double GanttTableRatio { get; set; }

        /// <summary>
        /// Процентное отношение диараграммы Ганта к графику
        /// </summary>
        [XmlElement("GanttChartRatio")]
        public double GanttChartRatio { get; set; }

        /// <summary>
        /// Ширины диаграммы Ганта
        /// </summary>
        [XmlElement("GanttColumnsWidth")]
        public StringCollection GanttColumnsWidth { get; set; }

        /// <summary>
        /// Порядок отображения столбцов диаграммы Ганта
        /// </summary>
        [XmlElement("GanttColumnsOrder")]
        public StringCollection GanttColumnsOrder { get; set; }

        /// <summary>
        /// Видимость столбцов диаграммы Ганта
        /// </summary>
        [XmlElement("GanttColumnsVisibility")]
        public StringCollection GanttColumnsVisibility { get; set; }

        /// <summary>
        /// Ширины специфичных столбцов диаграммы Ганта
        /// </summary>
        [XmlElement("GanttCustomColumnsWidth")]
        public StringCollection GanttCustomColumnsWidth { get; set; }

        /// <summary>
        /// Порядок отображения специфичных столбцов диаграммы Ганта
        /// </summary>
        [XmlElement("GanttCustomColumnsOrder")]
        public StringCollection GanttCustomColumnsOrder { get; set; }

        /// <summary>
        /// Видимость специфичных столбцов диаграммы Ганта
        /// </summary>
        [XmlElement("GanttCustomColumnsVisibility")]
        public StringCollection GanttCustomColumnsVisibility { get; set; }

        /// <summary>
        /// Ширина таблицы с загрузкой ресурсами
        /// </summary>
        [XmlElement("ResourceLoadColumnsWidth")]
        public StringCollection ResourceLoadColumnsWidth { get; set; }

        /// <summary>
        /// Порядок отображения столбцов таблицы с загрузкой ресурсами
        /// </summary>
        [XmlElement("ResourceLoadColumnsOrder")]
        public StringCollection ResourceLoadColumnsOrder { get; set; }

        /// <summary>
        /// Видимость столбцов таблицы с загрузкой ресурсами
        /// </summary>
        [XmlElement("ResourceLoadColumnsVisibility")]
        public StringCollection ResourceLoadColumnsVisibility { get; set; }

        /// <summary>
        /// Высота таблицы с загрузкой ресурсами
        /// </summary>
        [XmlElement("ResourceLoadHeight")]
        public double ResourceLoadHeight { get; set; }

        /// <summary>
        /// Режим отображения графика плана
        /// </summary>
        [XmlElement("SerializedPlanSpecificSettings")]
        public string SerializedPlanSpecificSettings { get; set; }

        /// <summary>
        /// Отображается ли график плана в диаграммной области
        /// </summary>
        [XmlElement("ShowPlanGanttChart")]
        public bool ShowPlanGanttChart { get; set; }

        /// <summary>
        /// Фильтр диаграммы ресурсов по ФИО
        /// </summary>
        [XmlElement("ResourceLoadNameFilter")]
        public string ResourceLoadNameFilter { get; set; }

        /// <summary>
        /// Фильтр диаграммы ресурсов по должности
        /// </summary>
        [XmlElement("ResourceLoadPositionFilter")]
        public StringCollection ResourceLoadPositionFilter { get; set; }

        /// <summary>
        /// Фильтр диаграммы ресурсов по отделу
        /// </summary>
        [XmlElement("ResourceLoadDepartmentFilter")]
        public StringCollection ResourceLoadDepartmentFilter { get; set; }

        /// <summary>
        /// Применён ли фильтр по ФИО
        /// </summary>
        [XmlElement("ResourceLoadIsNameFiltered")]
        public bool ResourceLoadIsNameFiltered { get; set; }

        /// <summary>
        /// Применён ли фильтр по должности
        /// </summary>
        [XmlElement("ResourceLoadIsPositionFiltered")]
        public bool ResourceLoadIsPositionFiltered { get; set; }

        /// <summary>
        /// Применён ли фильтр по отделу
        /// </summary>
        [XmlElement("ResourceLoadIsDepartmentFiltered")]
        public bool ResourceLoadIsDepartmentFiltered { get; set; }

        /// <summary>
        /// Отображается ли панель чата
        /// </summary>
        [XmlElement("ShowChatPanel")]
        public bool ShowChatPanel { get; set; }

        /// <summary>
        /// Ширина панели чата
        /// </summary>
        [XmlElement("ChatPanelWidth")]
        public double ChatPanelWidth { get; set; }

        #endregion Props

        #region Methods

        /// <summary>
        /// Применяет настройки по умолчанию
        /// </summary>
        public static void ApplyDefault()
        {
            // Значения сохранённые по умолчанию
            var defaultGanttColumnsWidth =
                PlanSettings.Default.GanttColumnsWidthDefault;
            // The Default-suffixed values are themselves stored settings, so the Reset call below
            // would replace them too; reading them into locals first lets the code write them back
            // once Reset is done.
            var defaultGanttColumnsVisibility =
                PlanSettings.Default.GanttColumnsVisibilityDefault;
            // The resource load table's column width and visibility defaults are captured the same
            // way, for the same reason.
            var defaultColumnsWidth =
                PlanSettings.Default.ResourceLoadColumnsWidthDefault;
            var defaultColumnsVisibility =
                PlanSettings.Default.ResourceLoadColumnsVisibilityDefault;
            // This value is captured only to seed the current ChatPanelWidth further down.
            var defaultChatPanelWidth =
                PlanSettings.Default.ChatPanelWidthDefault;

            // Устанавились настройки по умолчанию
            PlanSettings.Default.Reset();

            // Значения восстановленные по умолчанию
            PlanSettings.Default.GanttColumnsWidthDefault = defaultGanttColumnsWidth;
            // These writes must come after Reset, or Reset would overwrite them: if a stored
            // GanttColumnsWidthDefault holds widths W, Reset replaces it with the settings file
            // default, and this line puts W back.
            PlanSettings.Default.GanttColumnsVisibilityDefault = defaultGanttColumnsVisibility;
            PlanSettings.Default.ResourceLoadColumnsWidthDefault = defaultColumnsWidth;
            PlanSettings.Default.ResourceLoadColumnsVisibilityDefault = defaultColumnsVisibility;

            // Устанавливаем настройки текущей сессии на значения по умолчанию
            PlanSettings.Default.GanttColumnsWidth = defaultGanttColumnsWidth;
            // The live session values take the same captured defaults, so the Gantt and resource
            // load grids start from the stored default widths and visibility rather than from
            // whatever Reset produced.
            PlanSettings.Default.GanttColumnsVisibility = defaultGanttColumnsVisibility;
            PlanSettings.Default.ResourceLoadColumnsWidth = defaultColumnsWidth;
            PlanSettings.Default.ResourceLoadColumnsVisibility = defaultColumnsVisibility;
            // All three resource load filters are emptied here, and the matching Is...Filtered
            // flags are cleared below, so no filter is left active after a reset.
            PlanSettings.Default.ResourceLoadNameFilter = null;
            PlanSettings.Default.ResourceLoadPositionFilter = null;
            PlanSettings.Default.ResourceLoadDepartmentFilter = null;
            // Each flag pairs with the filter value cleared above; setting both keeps the filter
            // text and its on/off state consistent.
            PlanSettings.Default.ResourceLoadIsNameFiltered = false;
            PlanSettings.Default.ResourceLoadIsPositionFiltered = false;
            PlanSettings.Default.ResourceLoadIsDepartmentFiltered = false;
            // The chat panel is hidden, but its width is set to the captured default, so showing
            // the panel later uses that width.
            PlanSettings.Default.ShowChatPanel = false;
            PlanSettings.Default.ChatPanelWidth = defaultChatPanelWidth;

            // Сохраняем настройки по умолчанию
            PlanSettings.Default.Save();
        }

        /// <summary>
        /// Получает текущие настройки
        /// </summary>
        /// <returns>Текущие настройки</returns>
        public static PlanLayoutInfo GetCurrent()
        {
            // Builds a fresh snapshot from the values PlanSettings.Default holds at call time;
            // every property is filled from the setting of the same name, in the same order
            // ApplyCurrent writes them back.
            PlanLayoutInfo layoutInfo = new PlanLayoutInfo
            {
                ShowResourceLoad = PlanSettings.Default.ShowResourceLoad,
                ShowCriticalPath = PlanSettings.Default.ShowCriticalPath,
                ShowTasksExecution = PlanSettings.Default.ShowTasksExecution,
                ShowSummaryWork = PlanSettings.Default.ShowSummaryWork,
                ShowCompletedTasks = PlanSettings.Default.ShowCompletedTasks,
                ShowRibbon = PlanSettings.Default.ShowRibbon,
                GanttTableRatio = PlanSettings.Default.GanttTableRatio,
                GanttChartRatio = PlanSettings.Default.GanttChartRatio,
                GanttColumnsWidth = PlanSettings.Default.GanttColumnsWidth,
                GanttColumnsOrder = PlanSettings.Default.GanttColumnsOrder,
                GanttColumnsVisibility = PlanSettings.Default.GanttColumnsVisibility,
                GanttCustomColumnsWidth = PlanSettings.Default.GanttCustomColumnsWidth,
                GanttCustomColumnsOrder = PlanSettings.Default.GanttCustomColumnsOrder,
                GanttCustomColumnsVisibility = PlanSettings.Default.GanttCustomColumnsVisibility,
                ResourceLoadColumnsWidth = PlanSettings.Default.ResourceLoadColumnsWidth,
                ResourceLoadColumnsOrder = PlanSettings.Default.ResourceLoadColumnsOrder,
                ResourceLoadColumnsVisibility = PlanSettings.Default.ResourceLoadColumnsVisibility,
                ResourceLoadHeight = PlanSettings.Default.ResourceLoadHeight,
                SerializedPlanSpecificSettings = PlanSettings.Default.SerializedPlanSpecificSettings,
                ShowPlanGanttChart = PlanSettings.Default.ShowPlanGanttChart,
                ResourceLoadNameFilter = PlanSettings.Default.ResourceLoadNameFilter,
                ResourceLoadPositionFilter = PlanSettings.Default.ResourceLoadPositionFilter,
                ResourceLoadDepartmentFilter = PlanSettings.Default.ResourceLoadDepartmentFilter,
                ResourceLoadIsNameFiltered = PlanSettings.Default.ResourceLoadIsNameFiltered,
                ResourceLoadIsPositionFiltered = PlanSettings.Default.ResourceLoadIsPositionFiltered,
                ResourceLoadIsDepartmentFiltered = PlanSettings.Default.ResourceLoadIsDepartmentFiltered,
                ShowChatPanel = PlanSettings.Default.ShowChatPanel,
                ChatPanelWidth = PlanSettings.Default.ChatPanelWidth
            };

            // Layout.UpdateCurrent stores this instance in its _layoutInfo field, which makes
            // Layout.IsLoaded true and lets Layout.Data serialize it.
            return layoutInfo;
        }

        /// <summary>
        /// Применяет настройки
        /// </summary>
        public override void ApplyCurrent()
        {
            // Restores a snapshot, typically one produced by Layout.Data's setter, into the live
            // settings; Layout.ApplyCurrent calls this only for a non-default layout whose data is
            // loaded.
            PlanSettings.Default.ShowResourceLoad = ShowResourceLoad;
            PlanSettings.Default.ShowCriticalPath = ShowCriticalPath;
            PlanSettings.Default.ShowTasksExecution = ShowTasksExecution;
            PlanSettings.Default.ShowSummaryWork = ShowSummaryWork;
            PlanSettings.Default.ShowCompletedTasks = ShowCompletedTasks;
            PlanSettings.Default.ShowRibbon = ShowRibbon;
            // The ratios are copied without range checks, so whatever number the stored XML held
            // reaches the settings unchanged.
            PlanSettings.Default.GanttTableRatio = GanttTableRatio;
            PlanSettings.Default.GanttChartRatio = GanttChartRatio;
            // Column collections arrive as deserialized; a Data string that lacks one of these
            // elements leaves the property at its type default, and that default is what gets
            // written into the store.
            PlanSettings.Default.GanttColumnsWidth = GanttColumnsWidth;
            PlanSettings.Default.GanttColumnsOrder = GanttColumnsOrder;
            PlanSettings.Default.GanttColumnsVisibility = GanttColumnsVisibility;
            PlanSettings.Default.GanttCustomColumnsWidth = GanttCustomColumnsWidth;
            PlanSettings.Default.GanttCustomColumnsOrder = GanttCustomColumnsOrder;
            PlanSettings.Default.GanttCustomColumnsVisibility = GanttCustomColumnsVisibility;
            PlanSettings.Default.ResourceLoadColumnsWidth = ResourceLoadColumnsWidth;
            PlanSettings.Default.ResourceLoadColumnsOrder = ResourceLoadColumnsOrder;
            PlanSettings.Default.ResourceLoadColumnsVisibility = ResourceLoadColumnsVisibility;
            // The height of the resource load table is copied as stored, with no bounds applied.
            PlanSettings.Default.ResourceLoadHeight = ResourceLoadHeight;
            // This string is passed through whole; its inner format is neither read nor checked
            // here.
            PlanSettings.Default.SerializedPlanSpecificSettings = SerializedPlanSpecificSettings;
            PlanSettings.Default.ShowPlanGanttChart = ShowPlanGanttChart;
            // The filter values and their flags are restored together, so a saved filter comes
            // back active or inactive exactly as it was captured.
            PlanSettings.Default.ResourceLoadNameFilter = ResourceLoadNameFilter;
            PlanSettings.Default.ResourceLoadPositionFilter = ResourceLoadPositionFilter;
            PlanSettings.Default.ResourceLoadDepartmentFilter = ResourceLoadDepartmentFilter;
            PlanSettings.Default.ResourceLoadIsNameFiltered = ResourceLoadIsNameFiltered;
            PlanSettings.Default.ResourceLoadIsPositionFiltered = ResourceLoadIsPositionFiltered;
            PlanSettings.Default.ResourceLoadIsDepartmentFiltered = ResourceLoadIsDepartmentFiltered;
            // Chat panel visibility and width travel as a pair, matching how ApplyDefault resets
            // them.
            PlanSettings.Default.ShowChatPanel = ShowChatPanel;
            PlanSettings.Default.ChatPanelWidth = ChatPanelWidth;

            // Save persists the values just written; without it they would stay only in memory,
            // and the next GetCurrent in this session would still see them while a later start of
            // the program would not.
            PlanSettings.Default.Save();
        }

        #endregion Methods
    }
}
