using System;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Properties;

namespace Elvedex.SYRELIN.Data.Models.Layouts
{
    /// <summary>
    /// Представляет информацию о представлении списка планов
    /// </summary>
    [Serializable]
    [XmlRoot("LayoutInfo")]
    public class PlanListLayoutInfo : LayoutInfo
    {
        #region Props

        /// <summary>
        /// Отображается ли лента инструментов
        /// </summary>
        [XmlElement("ShowRibbon")]
        public bool ShowRibbon { get; set; }

        /// <summary>
        /// Отображается ли панель выбора вариантов отображения информации
        /// </summary>
        [XmlElement("ShowOptionCommands")]
        public bool ShowOptionCommands { get; set; }

        /// <summary>
        /// Процентное отношение диараграммы Ганта к таблице со списком
        /// </summary>
        [XmlElement("GanttTableRatio")]
        public double GanttTableRatio { get; set; }

        /// <summary>
        /// Процентное отношения диаграммы Ганта к графику план факта
        /// </summary>
        [XmlElement("GanttChartRatio")]
        public double GanttChartRatio { get; set; }

        /// <summary>
        /// индекс последенй отсортированной колонки
        /// </summary>
        [XmlElement("SortedColumn")]
        public int SortedColumn { get; set; }

        /// <summary>
        /// Гуид столбца, по которому выполнялась последняя сортировка
        /// </summary>
        [XmlElement("SortedColumnGuid")]
        public Guid SortedColumnGuid { get; set; }

        /// <summary>
        /// Был ли последний метод сортировки по возрастанию
        /// </summary>
        [XmlElement("AscendingSort")]
        public bool AscendingSort { get; set; }

        /// <summary>
        /// Ширина первой таблицы диаграммы Ганта
        /// </summary>
        [XmlElement("GanttColumnsWidth")]
        public StringCollection GanttColumnsWidth { get; set; }

        /// <summary>
        /// Порядок отображения столбцов первой таблицы диаграммы Ганта
        /// </summary>
        [XmlElement("GanttColumnsOrder")]
        public StringCollection GanttColumnsOrder { get; set; }

        /// <summary>
        /// Видимость столбцов первой таблицы диаграммы Ганта
        /// </summary>
        [XmlElement("GanttColumnsVisibility")]
        public StringCollection GanttColumnsVisibility { get; set; }

        /// <summary>
        /// Ширина второй таблицы диаграммы Ганта
        /// </summary>
        [XmlElement("GanttCustomColumnsWidth")]
        public StringCollection GanttCustomColumnsWidth { get; set; }

        /// <summary>
        /// Порядок отображения столбцов второй таблицы диаграммы Ганта
        /// </summary>
        [XmlElement("GanttCustomColumnsOrder")]
        public StringCollection GanttCustomColumnsOrder { get; set; }

        /// <summary>
        /// Видимость столбцов второй таблицы диаграммы Ганта
        /// </summary>
        [XmlElement("GanttCustomColumnsVisibility")]
        public StringCollection GanttCustomColumnsVisibility { get; set; }

        /// <summary>
        /// В какие таблицы развернуты планы по условиям группировки
        /// </summary>
        [XmlElement("ExpandedCondition")]
        public StringCollection ExpandedCondition { get; set; }

        /// <summary>
        /// Тип группировки в таблице
        /// </summary>
        [XmlElement("GroupedType")]
        public int GroupedType { get; set; }

        /// <summary>
        /// Размер диаграммы Ганта и план-факта
        /// </summary>
        [XmlElement("GanttChartScale")]
        public byte GanttChartScale { get; set; }

        /// <summary>
        /// Настройки фильтра по инициатору
        /// </summary>
        [XmlElement("InitiatorComboBoxSettings")]
        public string InitiatorComboBoxSettings { get; set; }

        /// <summary>
        /// Настройки фильтра по ресурсу
        /// </summary>
        [XmlElement("ResourceComboBoxSettings")]
        public string ResourceComboBoxSettings { get; set; }

        /// <summary>
        /// Настройки фильтра по плану
        /// </summary>
        [XmlElement("PlanComboBoxSettings")]
        public string PlanComboBoxSettings { get; set; }

        /// <summary>
        /// Настройки фильтра по шаблону
        /// </summary>
        [XmlElement("TemplateComboBoxSettings")]
        public string TemplateComboBoxSettings { get; set; }

        /// <summary>
        /// Отображается ли панель чата
        /// </summary>
        [XmlElement("ShowChatWindow")]
        public bool ShowChatWindow { get; set; }

        /// <summary>
        /// Ширина панели чата
        /// </summary>
        [XmlElement("ChatWindowWidth")]
        public double ChatWindowWidth { get; set; }

        #endregion Props

        #region Methods

        /// <summary>
        /// Применяет настройки по умолчанию
        /// </summary>
        public static void ApplyDefault()
        {
            // Значения сохранённые по умолчанию
            var defaultGanttColumnsWidth =
                PlanListSettings.Default.GanttColumnsWidthDefault;
            // These defaults are read before Reset, because Reset would return them to their
            // built-in values.
            var defaultGanttColumnsVisibility =
                PlanListSettings.Default.GanttColumnsVisibilityDefault;
            // The second table's defaults also include its column order; the first table's order
            // is not kept, so Reset sets it.
            var defaultCustomColumnsWidth =
                PlanListSettings.Default.GanttCustomColumnsWidthDefault;
            var defaultCustomColumnsOrder =
                PlanListSettings.Default.GanttCustomColumnsOrderDefault;
            var defaultCustomColumnsVisibility =
                PlanListSettings.Default.GanttCustomColumnsVisibilityDefault;

            // Устанавились настройки по умолчанию
            PlanListSettings.Default.Reset();

            // Значения восстановленные по умолчанию
            PlanListSettings.Default.GanttColumnsWidthDefault = defaultGanttColumnsWidth;
            // Restoring the defaults keeps those changed at run time.
            PlanListSettings.Default.GanttColumnsVisibilityDefault = defaultGanttColumnsVisibility;

            // Устанавливаем настройки текущей сессии на значения по умолчанию
            PlanListSettings.Default.GanttColumnsWidth = defaultGanttColumnsWidth;
            // The first table's current column order is not set here and keeps the value that
            // Reset gave it.
            PlanListSettings.Default.GanttColumnsVisibility = defaultGanttColumnsVisibility;

            // Значения восстановленные по умолчанию
            PlanListSettings.Default.GanttCustomColumnsWidthDefault = defaultCustomColumnsWidth;
            // The second table's defaults are restored in the same way as the first table's.
            PlanListSettings.Default.GanttCustomColumnsOrderDefault = defaultCustomColumnsOrder;
            PlanListSettings.Default.GanttCustomColumnsVisibilityDefault = defaultCustomColumnsVisibility;

            // Устанавливаем настройки текущей сессии на значения по умолчанию
            PlanListSettings.Default.GanttCustomColumnsWidth = defaultCustomColumnsWidth;
            // Unlike the first table, the second table's current order is set from the kept
            // default.
            PlanListSettings.Default.GanttCustomColumnsOrder = defaultCustomColumnsOrder;
            // Sorting, grouping, filters and chat window settings are left at the values Reset
            // gave them.
            PlanListSettings.Default.GanttCustomColumnsVisibility = defaultCustomColumnsVisibility;
            
            // Сохраняем настройки по умолчанию
            PlanListSettings.Default.Save();
        }

        /// <summary>
        /// Получает текущие настройки
        /// </summary>
        /// <returns>Текущие настройки</returns>
        public static PlanListLayoutInfo GetCurrent()
        {
            // The collections are taken from the settings object as they are, without building a
            // copy here.
            PlanListLayoutInfo layoutInfo = new PlanListLayoutInfo
            {
                ShowRibbon = PlanListSettings.Default.ShowRibbon,
                ShowOptionCommands = PlanListSettings.Default.ShowOptionCommands,
                GanttTableRatio = PlanListSettings.Default.GanttTableRatio,
                GanttChartRatio = PlanListSettings.Default.GanttChartRatio,
                SortedColumn = PlanListSettings.Default.SortedColumn,
                SortedColumnGuid = PlanListSettings.Default.SortedColumnGuid,
                AscendingSort = PlanListSettings.Default.AscendingSort,
                GanttColumnsWidth = PlanListSettings.Default.GanttColumnsWidth,
                GanttColumnsOrder = PlanListSettings.Default.GanttColumnsOrder,
                GanttColumnsVisibility = PlanListSettings.Default.GanttColumnsVisibility,
                GanttCustomColumnsWidth = PlanListSettings.Default.GanttCustomColumnsWidth,
                GanttCustomColumnsOrder = PlanListSettings.Default.GanttCustomColumnsOrder,
                GanttCustomColumnsVisibility = PlanListSettings.Default.GanttCustomColumnsVisibility,
                ExpandedCondition = PlanListSettings.Default.ExpandedCondition,
                GroupedType = PlanListSettings.Default.GroupedType,
                GanttChartScale = PlanListSettings.Default.GanttChartScale,
                InitiatorComboBoxSettings = PlanListSettings.Default.InitiatorComboBoxSettings,
                ResourceComboBoxSettings = PlanListSettings.Default.ResourceComboBoxSettings,
                PlanComboBoxSettings = PlanListSettings.Default.PlanComboBoxSettings,
                TemplateComboBoxSettings = PlanListSettings.Default.TemplateComboBoxSettings,
                ShowChatWindow = PlanListSettings.Default.ShowChatWindow,
                ChatWindowWidth = PlanListSettings.Default.ChatWindowWidth
            };

            // Every serialized property is filled from the settings, so a snapshot holds the
            // complete state of the list view.
            return layoutInfo;
        }

        /// <summary>
        /// Применяет настройки
        /// </summary>
        public override void ApplyCurrent()
        {
            // Each stored value overwrites the matching setting, with no checks on range or
            // consistency.
            PlanListSettings.Default.ShowRibbon = ShowRibbon;
            PlanListSettings.Default.ShowOptionCommands = ShowOptionCommands;
            PlanListSettings.Default.GanttTableRatio = GanttTableRatio;
            PlanListSettings.Default.GanttChartRatio = GanttChartRatio;
            // Both the index and the Guid of the sorted column are restored, and which of them the
            // view uses is decided elsewhere.
            PlanListSettings.Default.SortedColumn = SortedColumn;
            PlanListSettings.Default.SortedColumnGuid = SortedColumnGuid;
            PlanListSettings.Default.AscendingSort = AscendingSort;
            PlanListSettings.Default.GanttColumnsWidth = GanttColumnsWidth;
            PlanListSettings.Default.GanttColumnsOrder = GanttColumnsOrder;
            PlanListSettings.Default.GanttColumnsVisibility = GanttColumnsVisibility;
            PlanListSettings.Default.GanttCustomColumnsWidth = GanttCustomColumnsWidth;
            PlanListSettings.Default.GanttCustomColumnsOrder = GanttCustomColumnsOrder;
            PlanListSettings.Default.GanttCustomColumnsVisibility = GanttCustomColumnsVisibility;
            PlanListSettings.Default.ExpandedCondition = ExpandedCondition;
            PlanListSettings.Default.GroupedType = GroupedType;
            // This is a byte, so any value stored in XML outside 0 to 255 fails when the XML is
            // deserialized, before it ever reaches here.
            PlanListSettings.Default.GanttChartScale = GanttChartScale;
            // These filter strings are passed through as stored and are not read here.
            PlanListSettings.Default.InitiatorComboBoxSettings = InitiatorComboBoxSettings;
            PlanListSettings.Default.ResourceComboBoxSettings = ResourceComboBoxSettings;
            PlanListSettings.Default.PlanComboBoxSettings = PlanComboBoxSettings;
            PlanListSettings.Default.TemplateComboBoxSettings = TemplateComboBoxSettings;
            PlanListSettings.Default.ShowChatWindow = ShowChatWindow;
            PlanListSettings.Default.ChatWindowWidth = ChatWindowWidth;

            // Saving straight away keeps the applied layout if the program closes.
            PlanListSettings.Default.Save();
        }

        #endregion Methods
    }
}
