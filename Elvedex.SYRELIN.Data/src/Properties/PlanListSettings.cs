namespace Elvedex.SYRELIN.Data.Properties
{
    /// <summary>
    /// Настройки представления списка планов, сохраняемые между сеансами.
    /// </summary>
    public sealed partial class PlanListSettings : global::System.Configuration.ApplicationSettingsBase
    {
        private static PlanListSettings defaultInstance = ((PlanListSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new PlanListSettings())));

        public static PlanListSettings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AscendingSort
        {
            get { return ((bool)(this["AscendingSort"])); }
            set { this["AscendingSort"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public double ChatWindowWidth
        {
            get { return ((double)(this["ChatWindowWidth"])); }
            set { this["ChatWindowWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection ExpandedCondition
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["ExpandedCondition"])); }
            set { this["ExpandedCondition"] = value; }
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
        public byte GanttChartScale
        {
            get { return ((byte)(this["GanttChartScale"])); }
            set { this["GanttChartScale"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte GanttChartScaleDefault
        {
            get { return ((byte)(this["GanttChartScaleDefault"])); }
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
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsOrderDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsOrderDefault"])); }
            set { this["GanttCustomColumnsOrderDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsVisibility
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsVisibility"])); }
            set { this["GanttCustomColumnsVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsVisibilityDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsVisibilityDefault"])); }
            set { this["GanttCustomColumnsVisibilityDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsWidth
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsWidth"])); }
            set { this["GanttCustomColumnsWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection GanttCustomColumnsWidthDefault
        {
            get { return ((global::System.Collections.Specialized.StringCollection)(this["GanttCustomColumnsWidthDefault"])); }
            set { this["GanttCustomColumnsWidthDefault"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0.5")]
        public double GanttTableRatio
        {
            get { return ((double)(this["GanttTableRatio"])); }
            set { this["GanttTableRatio"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int GroupedType
        {
            get { return ((int)(this["GroupedType"])); }
            set { this["GroupedType"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string InitiatorComboBoxSettings
        {
            get { return ((string)(this["InitiatorComboBoxSettings"])); }
            set { this["InitiatorComboBoxSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PlanComboBoxSettings
        {
            get { return ((string)(this["PlanComboBoxSettings"])); }
            set { this["PlanComboBoxSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ResourceComboBoxSettings
        {
            get { return ((string)(this["ResourceComboBoxSettings"])); }
            set { this["ResourceComboBoxSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShowChatWindow
        {
            get { return ((bool)(this["ShowChatWindow"])); }
            set { this["ShowChatWindow"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowOptionCommands
        {
            get { return ((bool)(this["ShowOptionCommands"])); }
            set { this["ShowOptionCommands"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowRibbon
        {
            get { return ((bool)(this["ShowRibbon"])); }
            set { this["ShowRibbon"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SortedColumn
        {
            get { return ((int)(this["SortedColumn"])); }
            set { this["SortedColumn"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("00000000-0000-0000-0000-000000000000")]
        public global::System.Guid SortedColumnGuid
        {
            get { return ((global::System.Guid)(this["SortedColumnGuid"])); }
            set { this["SortedColumnGuid"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TemplateComboBoxSettings
        {
            get { return ((string)(this["TemplateComboBoxSettings"])); }
            set { this["TemplateComboBoxSettings"] = value; }
        }
    }
}
