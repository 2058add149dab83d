namespace Elvedex.SYRELIN.Data.Properties
{
    /// <summary>
    /// Настройки представления плана, сохраняемые между сеансами.
    /// </summary>
    public sealed partial class PlanSettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static PlanSettings defaultInstance = ((PlanSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new PlanSettings())));

        public static PlanSettings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double ChatPanelWidth
        {
            get { return ((double)(this["ChatPanelWidth"])); }
            set { this["ChatPanelWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double ChatPanelWidthDefault
        {
            get { return ((double)(this["ChatPanelWidthDefault"])); }
            set { this["ChatPanelWidthDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double GanttChartRatio
        {
            get { return ((double)(this["GanttChartRatio"])); }
            set { this["GanttChartRatio"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public double GanttChartScaleDefault
        {
            get { return ((double)(this["GanttChartScaleDefault"])); }
            set { this["GanttChartScaleDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttColumnsOrder
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttColumnsOrder"])); }
            set { this["GanttColumnsOrder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttColumnsVisibility
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttColumnsVisibility"])); }
            set { this["GanttColumnsVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttColumnsVisibilityDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttColumnsVisibilityDefault"])); }
            set { this["GanttColumnsVisibilityDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttColumnsWidth
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttColumnsWidth"])); }
            set { this["GanttColumnsWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttColumnsWidthDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttColumnsWidthDefault"])); }
            set { this["GanttColumnsWidthDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsOrder
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsOrder"])); }
            set { this["GanttCustomColumnsOrder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsVisibility
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsVisibility"])); }
            set { this["GanttCustomColumnsVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsWidth
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsWidth"])); }
            set { this["GanttCustomColumnsWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double GanttTableRatio
        {
            get { return ((double)(this["GanttTableRatio"])); }
            set { this["GanttTableRatio"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadColumnsOrder
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadColumnsOrder"])); }
            set { this["ResourceLoadColumnsOrder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadColumnsVisibility
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadColumnsVisibility"])); }
            set { this["ResourceLoadColumnsVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadColumnsVisibilityDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadColumnsVisibilityDefault"])); }
            set { this["ResourceLoadColumnsVisibilityDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadColumnsWidth
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadColumnsWidth"])); }
            set { this["ResourceLoadColumnsWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadColumnsWidthDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadColumnsWidthDefault"])); }
            set { this["ResourceLoadColumnsWidthDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadDepartmentFilter
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadDepartmentFilter"])); }
            set { this["ResourceLoadDepartmentFilter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("200")]
        public double ResourceLoadHeight
        {
            get { return ((double)(this["ResourceLoadHeight"])); }
            set { this["ResourceLoadHeight"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResourceLoadIsDepartmentFiltered
        {
            get { return ((bool)(this["ResourceLoadIsDepartmentFiltered"])); }
            set { this["ResourceLoadIsDepartmentFiltered"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResourceLoadIsNameFiltered
        {
            get { return ((bool)(this["ResourceLoadIsNameFiltered"])); }
            set { this["ResourceLoadIsNameFiltered"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ResourceLoadIsPositionFiltered
        {
            get { return ((bool)(this["ResourceLoadIsPositionFiltered"])); }
            set { this["ResourceLoadIsPositionFiltered"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ResourceLoadNameFilter
        {
            get { return ((string)(this["ResourceLoadNameFilter"])); }
            set { this["ResourceLoadNameFilter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ResourceLoadPositionFilter
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ResourceLoadPositionFilter"])); }
            set { this["ResourceLoadPositionFilter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SerializedPlanSpecificSettings
        {
            get { return ((string)(this["SerializedPlanSpecificSettings"])); }
            set { this["SerializedPlanSpecificSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowChatPanel
        {
            get { return ((bool)(this["ShowChatPanel"])); }
            set { this["ShowChatPanel"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowCompletedTasks
        {
            get { return ((bool)(this["ShowCompletedTasks"])); }
            set { this["ShowCompletedTasks"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowCriticalPath
        {
            get { return ((bool)(this["ShowCriticalPath"])); }
            set { this["ShowCriticalPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowPlanGanttChart
        {
            get { return ((bool)(this["ShowPlanGanttChart"])); }
            set { this["ShowPlanGanttChart"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowResourceLoad
        {
            get { return ((bool)(this["ShowResourceLoad"])); }
            set { this["ShowResourceLoad"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowRibbon
        {
            get { return ((bool)(this["ShowRibbon"])); }
            set { this["ShowRibbon"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowSummaryWork
        {
            get { return ((bool)(this["ShowSummaryWork"])); }
            set { this["ShowSummaryWork"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowTasksExecution
        {
            get { return ((bool)(this["ShowTasksExecution"])); }
            set { this["ShowTasksExecution"] = value; }
        }
    }
}
