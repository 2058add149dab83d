namespace Elvedex.SYRELIN.Application.Properties
{
    /// <summary>
    /// Пользовательские настройки приложения, сохраняемые между сеансами (user.config).
    /// </summary>
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AddSubplanDialogGridViewSettings
        {
            get { return ((string)(this["AddSubplanDialogGridViewSettings"])); }
            set { this["AddSubplanDialogGridViewSettings"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentCulture
        {
            get { return ((string)(this["CurrentCulture"])); }
            set { this["CurrentCulture"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EffortDashBoardProjectGridColumnWidth
        {
            get { return ((string)(this["EffortDashBoardProjectGridColumnWidth"])); }
            set { this["EffortDashBoardProjectGridColumnWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EffortDashBoardTaskGridColumnWidth
        {
            get { return ((string)(this["EffortDashBoardTaskGridColumnWidth"])); }
            set { this["EffortDashBoardTaskGridColumnWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EffortReportingReportGridColumnWidth
        {
            get { return ((string)(this["EffortReportingReportGridColumnWidth"])); }
            set { this["EffortReportingReportGridColumnWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EffortTimeSheetReportGridColumnOrder
        {
            get { return ((string)(this["EffortTimeSheetReportGridColumnOrder"])); }
            set { this["EffortTimeSheetReportGridColumnOrder"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string EffortTimeSheetReportGridColumnWidth
        {
            get { return ((string)(this["EffortTimeSheetReportGridColumnWidth"])); }
            set { this["EffortTimeSheetReportGridColumnWidth"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PrintFitToOnePage
        {
            get { return ((bool)(this["PrintFitToOnePage"])); }
            set { this["PrintFitToOnePage"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PrintingShowFooter
        {
            get { return ((bool)(this["PrintingShowFooter"])); }
            set { this["PrintingShowFooter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PrintingShowHeader
        {
            get { return ((bool)(this["PrintingShowHeader"])); }
            set { this["PrintingShowHeader"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public byte ResourceLoadsGanttChartScale
        {
            get { return ((byte)(this["ResourceLoadsGanttChartScale"])); }
            set { this["ResourceLoadsGanttChartScale"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectGanttPrintOptionIndex
        {
            get { return ((int)(this["SelectGanttPrintOptionIndex"])); }
            set { this["SelectGanttPrintOptionIndex"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectOrientationIndex
        {
            get { return ((int)(this["SelectOrientationIndex"])); }
            set { this["SelectOrientationIndex"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectPaperSize
        {
            get { return ((int)(this["SelectPaperSize"])); }
            set { this["SelectPaperSize"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int SelectPrinter
        {
            get { return ((int)(this["SelectPrinter"])); }
            set { this["SelectPrinter"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowNotifications
        {
            get { return ((bool)(this["ShowNotifications"])); }
            set { this["ShowNotifications"] = value; }
        }
    }
}
