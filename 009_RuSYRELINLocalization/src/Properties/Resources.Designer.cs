namespace Ru.SYRELIN.Localization.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    public partial class Resources {
        
        public static string ExportToMSWord {
            get {
                return ResourceManager.GetString("ExportToMSWord", resourceCulture);
            }
        }
        
        public static string ExportToPilot {
            get {
                return ResourceManager.GetString("ExportToPilot", resourceCulture);
            }
        }
        
        public static string ExportXmlToFiles {
            get {
                return ResourceManager.GetString("ExportXmlToFiles", resourceCulture);
            }
        }
        
        public static string Fact {
            get {
                return ResourceManager.GetString("Fact", resourceCulture);
            }
        }
        
        public static string FieldEmptyError {
            get {
                return ResourceManager.GetString("FieldEmptyError", resourceCulture);
            }
        }

        public static string FieldNameHeader {
            get {
                return ResourceManager.GetString("FieldNameHeader", resourceCulture);
            }
        }
        
        public static string FieldType {
            get {
                return ResourceManager.GetString("FieldType", resourceCulture);
            }
        }
        
        public static string FieldTypeHeader {
            get {
                return ResourceManager.GetString("FieldTypeHeader", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string Filter1 {
            get {
                return ResourceManager.GetString("Filter1", resourceCulture);
            }
        }
        
        public static string Filters {
            get {
                return ResourceManager.GetString("Filters", resourceCulture);
            }
        }
        
        public static string FiltersHeader {
            get {
                return ResourceManager.GetString("FiltersHeader", resourceCulture);
            }
        }
        
        public static string Finance {
            get {
                return ResourceManager.GetString("Finance", resourceCulture);
            }
        }
        
        public static string FinancialReport {
            get {
                return ResourceManager.GetString("FinancialReport", resourceCulture);
            }
        }
        
        public static string Finish {
            get {
                return ResourceManager.GetString("Finish", resourceCulture);
            }
        }
        
        public static string Finished {
            get {
                return ResourceManager.GetString("Finished", resourceCulture);
            }
        }
        
        public static string FinishedWorks {
            get {
                return ResourceManager.GetString("FinishedWorks", resourceCulture);
            }
        }

        public static string FinishHeader {
            get {
                return ResourceManager.GetString("FinishHeader", resourceCulture);
            }
        }

        public static string FinishTask {
            get {
                return ResourceManager.GetString("FinishTask", resourceCulture);
            }
        }
        
        public static string FinishTaskToPlanning {
            get {
                return ResourceManager.GetString("FinishTaskToPlanning", resourceCulture);
            }
        }
        
        public static string FinishToFinish {
            get {
                return ResourceManager.GetString("FinishToFinish", resourceCulture);
            }
        }
        
        public static string FinishToStart {
            get {
                return ResourceManager.GetString("FinishToStart", resourceCulture);
            }
        }
        
        public static string FitOnPageWidth {
            get {
                return ResourceManager.GetString("FitOnPageWidth", resourceCulture);
            }
        }
        
        public static string Fix {
            get {
                return ResourceManager.GetString("Fix", resourceCulture);
            }
        }
        
        public static string FixEndDate {
            get {
                return ResourceManager.GetString("FixEndDate", resourceCulture);
            }
        }
        
        public static string FixStartDate {
            get {
                return ResourceManager.GetString("FixStartDate", resourceCulture);
            }
        }
        
        public static string FixUsagePercent {
            get {
                return ResourceManager.GetString("FixUsagePercent", resourceCulture);
            }
        }
        
        public static string FrActualAcceptanceCertificates {
            get {
                return ResourceManager.GetString("FrActualAcceptanceCertificates", resourceCulture);
            }
        }
        
        public static string FrActualAcceptanceCertificatesNetwork {
            get {
                return ResourceManager.GetString("FrActualAcceptanceCertificatesNetwork", resourceCulture);
            }
        }
        
        public static string FrActualJournal {
            get {
                return ResourceManager.GetString("FrActualJournal", resourceCulture);
            }
        }
        
        public static string FrActualPlanPayments {
            get {
                return ResourceManager.GetString("FrActualPlanPayments", resourceCulture);
            }
        }
        
        public static string FrActualPlanPaymentsNetwork {
            get {
                return ResourceManager.GetString("FrActualPlanPaymentsNetwork", resourceCulture);
            }
        }
        
        public static string FrActualPlans {
            get {
                return ResourceManager.GetString("FrActualPlans", resourceCulture);
            }
        }
        
        public static string FrActualPlansNetwork {
            get {
                return ResourceManager.GetString("FrActualPlansNetwork", resourceCulture);
            }
        }
        
        public static string FrActualTasks {
            get {
                return ResourceManager.GetString("FrActualTasks", resourceCulture);
            }
        }
        
        public static string FrArchivedAcceptanceCertificates {
            get {
                return ResourceManager.GetString("FrArchivedAcceptanceCertificates", resourceCulture);
            }
        }
        
        public static string FrArchivedAcceptanceCertificatesNetwork {
            get {
                return ResourceManager.GetString("FrArchivedAcceptanceCertificatesNetwork", resourceCulture);
            }
        }
        
        public static string FrArchivedJournal {
            get {
                return ResourceManager.GetString("FrArchivedJournal", resourceCulture);
            }
        }
        
        public static string FrArchivedPlanPayments {
            get {
                return ResourceManager.GetString("FrArchivedPlanPayments", resourceCulture);
            }
        }
        
        public static string FrArchivedPlanPaymentsNetwork {
            get {
                return ResourceManager.GetString("FrArchivedPlanPaymentsNetwork", resourceCulture);
            }
        }
        
        public static string FrArchivedPlans {
            get {
                return ResourceManager.GetString("FrArchivedPlans", resourceCulture);
            }
        }
        
        public static string FrArchivedPlansNetwork {
            get {
                return ResourceManager.GetString("FrArchivedPlansNetwork", resourceCulture);
            }
        }
        
        public static string FrArchivedTasks {
            get {
                return ResourceManager.GetString("FrArchivedTasks", resourceCulture);
            }
        }
        
        public static string FrDeletedAcceptanceCertificates {
            get {
                return ResourceManager.GetString("FrDeletedAcceptanceCertificates", resourceCulture);
            }
        }
        
        public static string FrDeletedAcceptanceCertificatesNetwork {
            get {
                return ResourceManager.GetString("FrDeletedAcceptanceCertificatesNetwork", resourceCulture);
            }
        }
        
        public static string FrDeletedJournal {
            get {
                return ResourceManager.GetString("FrDeletedJournal", resourceCulture);
            }
        }
        
        public static string FrDeletedPlanPayments {
            get {
                return ResourceManager.GetString("FrDeletedPlanPayments", resourceCulture);
            }
        }
        
        public static string FrDeletedPlanPaymentsNetwork {
            get {
                return ResourceManager.GetString("FrDeletedPlanPaymentsNetwork", resourceCulture);
            }
        }
        
        public static string FrDeletedPlans {
            get {
                return ResourceManager.GetString("FrDeletedPlans", resourceCulture);
            }
        }
        
        public static string FrDeletedPlansNetwork {
            get {
                return ResourceManager.GetString("FrDeletedPlansNetwork", resourceCulture);
            }
        }
        
        public static string FrDeletedTasks {
            get {
                return ResourceManager.GetString("FrDeletedTasks", resourceCulture);
            }
        }
        
        public static string Free {
            get {
                return ResourceManager.GetString("Free", resourceCulture);
            }
        }
        
        public static string Free1 {
            get {
                return ResourceManager.GetString("Free1", resourceCulture);
            }
        }
        
        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        public static string From {
            get {
                return ResourceManager.GetString("From", resourceCulture);
            }
        }
        
        public static string FromHeader {
            get {
                return ResourceManager.GetString("FromHeader", resourceCulture);
            }
        }
        
        public static string FromThem {
            get {
                return ResourceManager.GetString("FromThem", resourceCulture);
            }
        }
        
        public static string FullDeletePlan {
            get {
                return ResourceManager.GetString("FullDeletePlan", resourceCulture);
            }
        }
        
        public static string FullDeletePlanNetwork {
            get {
                return ResourceManager.GetString("FullDeletePlanNetwork", resourceCulture);
            }
        }
        
        public static string FutureEfforts {
            get {
                return ResourceManager.GetString("FutureEfforts", resourceCulture);
            }
        }
        
        public static string GanttChart {
            get {
                return ResourceManager.GetString("GanttChart", resourceCulture);
            }
        }
        
        public static string GanttChartWithWorkList {
            get {
                return ResourceManager.GetString("GanttChartWithWorkList", resourceCulture);
            }
        }
        
        public static string GanttContainerException {
            get {
                return ResourceManager.GetString("GanttContainerException", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string GeneralData {
            get {
                return ResourceManager.GetString("GeneralData", resourceCulture);
            }
        }
        
        public static string Given {
            get {
                return ResourceManager.GetString("Given", resourceCulture);
            }
        }
        
        public static string GivenTask {
            get {
                return ResourceManager.GetString("GivenTask", resourceCulture);
            }
        }
        
        public static string GiveTaskToPlanning {
            get {
                return ResourceManager.GetString("GiveTaskToPlanning", resourceCulture);
            }
        }
        
        public static string GivingTask {
            get {
                return ResourceManager.GetString("GivingTask", resourceCulture);
            }
        }
        
        public static string GlobalLayouts {
            get {
                return ResourceManager.GetString("GlobalLayouts", resourceCulture);
            }
        }
        
        public static string GoToActivityFailed {
            get {
                return ResourceManager.GetString("GoToActivityFailed", resourceCulture);
            }
        }
        
        public static string GoToAttachment {
            get {
                return ResourceManager.GetString("GoToAttachment", resourceCulture);
            }
        }
        
        public static string GoToPlan {
            get {
                return ResourceManager.GetString("GoToPlan", resourceCulture);
            }
        }
        
        public static string GoToProject {
            get {
                return ResourceManager.GetString("GoToProject", resourceCulture);
            }
        }
        
        public static string GoToStartOfWork {
            get {
                return ResourceManager.GetString("GoToStartOfWork", resourceCulture);
            }
        }
        
        public static string GridViewAlwaysVisibleNewRow {
            get {
                return ResourceManager.GetString("GridViewAlwaysVisibleNewRow", resourceCulture);
            }
        }
        
        public static string GridViewClearFilter {
            get {
                return ResourceManager.GetString("GridViewClearFilter", resourceCulture);
            }
        }
        
        public static string GridViewFilter {
            get {
                return ResourceManager.GetString("GridViewFilter", resourceCulture);
            }
        }
        
        public static string GridViewFilterAnd {
            get {
                return ResourceManager.GetString("GridViewFilterAnd", resourceCulture);
            }
        }
        
        public static string GridViewFilterContains {
            get {
                return ResourceManager.GetString("GridViewFilterContains", resourceCulture);
            }
        }
        
        public static string GridViewFilterDoesNotContain {
            get {
                return ResourceManager.GetString("GridViewFilterDoesNotContain", resourceCulture);
            }
        }
        
        public static string GridViewFilterEndsWith {
            get {
                return ResourceManager.GetString("GridViewFilterEndsWith", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsContainedIn {
            get {
                return ResourceManager.GetString("GridViewFilterIsContainedIn", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsEmpty {
            get {
                return ResourceManager.GetString("GridViewFilterIsEmpty", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsGreaterThan {
            get {
                return ResourceManager.GetString("GridViewFilterIsGreaterThan", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsGreaterThanOrEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsGreaterThanOrEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsLessThan {
            get {
                return ResourceManager.GetString("GridViewFilterIsLessThan", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsLessThanOrEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsLessThanOrEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotContainedIn {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotContainedIn", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotEmpty {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotEmpty", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotEqualTo {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotEqualTo", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNotNull {
            get {
                return ResourceManager.GetString("GridViewFilterIsNotNull", resourceCulture);
            }
        }
        
        public static string GridViewFilterIsNull {
            get {
                return ResourceManager.GetString("GridViewFilterIsNull", resourceCulture);
            }
        }
        
        public static string GridViewFilterMatchCase {
            get {
                return ResourceManager.GetString("GridViewFilterMatchCase", resourceCulture);
            }
        }
        
        public static string GridViewFilterOr {
            get {
                return ResourceManager.GetString("GridViewFilterOr", resourceCulture);
            }
        }
        
        public static string GridViewFilterSelectAll {
            get {
                return ResourceManager.GetString("GridViewFilterSelectAll", resourceCulture);
            }
        }
        
        public static string GridViewFilterShowRowsWithValueThat {
            get {
                return ResourceManager.GetString("GridViewFilterShowRowsWithValueThat", resourceCulture);
            }
        }
        
        public static string GridViewFilterStartsWith {
            get {
                return ResourceManager.GetString("GridViewFilterStartsWith", resourceCulture);
            }
        }
        
        public static string GridViewGroupPanelText {
            get {
                return ResourceManager.GetString("GridViewGroupPanelText", resourceCulture);
            }
        }
        
        public static string GridViewGroupPanelTopTextGrouped {
            get {
                return ResourceManager.GetString("GridViewGroupPanelTopTextGrouped", resourceCulture);
            }
        }
        
        public static string GroupEditing {
            get {
                return ResourceManager.GetString("GroupEditing", resourceCulture);
            }
        }
        
        public static string GroupHeader {
            get {
                return ResourceManager.GetString("GroupHeader", resourceCulture);
            }
        }
        
        public static string GroupHeader1 {
            get {
                return ResourceManager.GetString("GroupHeader1", resourceCulture);
            }
        }
        
        public static string GroupingBy {
            get {
                return ResourceManager.GetString("GroupingBy", resourceCulture);
            }
        }
        
        public static string GroupingHeader {
            get {
                return ResourceManager.GetString("GroupingHeader", resourceCulture);
            }
        }
        
        public static string Hand {
            get {
                return ResourceManager.GetString("Hand", resourceCulture);
            }
        }
        
        public static string HasNewChatMessage {
            get {
                return ResourceManager.GetString("HasNewChatMessage", resourceCulture);
            }
        }
        
        public static string Header {
            get {
                return ResourceManager.GetString("Header", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string Help1 {
            get {
                return ResourceManager.GetString("Help1", resourceCulture);
            }
        }
        
        public static string Hour {
            get {
                return ResourceManager.GetString("Hour", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string IExecutor {
            get {
                return ResourceManager.GetString("IExecutor", resourceCulture);
            }
        }
        
        public static string Import {
            get {
                return ResourceManager.GetString("Import", resourceCulture);
            }
        }
        
        public static string ImportBaseNotEqual {
            get {
                return ResourceManager.GetString("ImportBaseNotEqual", resourceCulture);
            }
        }
        
        public static string ImportBaseNotEqualNetwork {
            get {
                return ResourceManager.GetString("ImportBaseNotEqualNetwork", resourceCulture);
            }
        }
        
        public static string ImportError {
            get {
                return ResourceManager.GetString("ImportError", resourceCulture);
            }
        }
        
        public static string ImportErrorCapture {
            get {
                return ResourceManager.GetString("ImportErrorCapture", resourceCulture);
            }
        }
        
        public static string ImportErrorNetwork {
            get {
                return ResourceManager.GetString("ImportErrorNetwork", resourceCulture);
            }
        }
        
        public static string ImportExport {
            get {
                return ResourceManager.GetString("ImportExport", resourceCulture);
            }
        }
        
        public static string ImportFromLoodsman {
            get {
                return ResourceManager.GetString("ImportFromLoodsman", resourceCulture);
            }
        }
        
        public static string ImportFromMSProject {
            get {
                return ResourceManager.GetString("ImportFromMSProject", resourceCulture);
            }
        }
        
        public static string ImportingAcrhive {
            get {
                return ResourceManager.GetString("ImportingAcrhive", resourceCulture);
            }
        }
        
        public static string ImportingCalendars {
            get {
                return ResourceManager.GetString("ImportingCalendars", resourceCulture);
            }
        }
        
        public static string ImportingPlans {
            get {
                return ResourceManager.GetString("ImportingPlans", resourceCulture);
            }
        }
        
        public static string ImportingTemplates {
            get {
                return ResourceManager.GetString("ImportingTemplates", resourceCulture);
            }
        }
        
        public static string ImportingWorkDictionary {
            get {
                return ResourceManager.GetString("ImportingWorkDictionary", resourceCulture);
            }
        }
        
        public static string ImportPlan {
            get {
                return ResourceManager.GetString("ImportPlan", resourceCulture);
            }
        }
        
        public static string ImportPlanNetwork {
            get {
                return ResourceManager.GetString("ImportPlanNetwork", resourceCulture);
            }
        }
        
        public static string ImportTemplate {
            get {
                return ResourceManager.GetString("ImportTemplate", resourceCulture);
            }
        }
        
        public static string ImportUserRights {
            get {
                return ResourceManager.GetString("ImportUserRights", resourceCulture);
            }
        }
        
        public static string InArchive {
            get {
                return ResourceManager.GetString("InArchive", resourceCulture);
            }
        }
        
        public static string IncludeCompletedTasks {
            get {
                return ResourceManager.GetString("IncludeCompletedTasks", resourceCulture);
            }
        }
        
        public static string IncludeStartedTasks {
            get {
                return ResourceManager.GetString("IncludeStartedTasks", resourceCulture);
            }
        }
        
        public static string IncompletedTasksFilter {
            get {
                return ResourceManager.GetString("IncompletedTasksFilter", resourceCulture);
            }
        }
        
        public static string InconclusiveUser {
            get {
                return ResourceManager.GetString("InconclusiveUser", resourceCulture);
            }
        }
        
        public static string IncorrectPort {
            get {
                return ResourceManager.GetString("IncorrectPort", resourceCulture);
            }
        }

        public static string IncorrectPreviousPlanStatusArgumentException {
            get {
                return ResourceManager.GetString("IncorrectPreviousPlanStatusArgumentException", resourceCulture);
            }
        }
        
        public static string IncorrectPreviousPlanStatusArgumentExceptionNetwork {
            get {
                return ResourceManager.GetString("IncorrectPreviousPlanStatusArgumentExceptionNetwork", resourceCulture);
            }
        }
        
        public static string Increase {
            get {
                return ResourceManager.GetString("Increase", resourceCulture);
            }
        }
        
        public static string IncreaseLevel {
            get {
                return ResourceManager.GetString("IncreaseLevel", resourceCulture);
            }
        }
        
        public static string InDeveloping {
            get {
                return ResourceManager.GetString("InDeveloping", resourceCulture);
            }
        }
        
        public static string IndustrialCalendar {
            get {
                return ResourceManager.GetString("IndustrialCalendar", resourceCulture);
            }
        }
        
        public static string Info {
            get {
                return ResourceManager.GetString("Info", resourceCulture);
            }
        }
        
        public static string Information {
            get {
                return ResourceManager.GetString("Information", resourceCulture);
            }
        }
        
        public static string InFuture {
            get {
                return ResourceManager.GetString("InFuture", resourceCulture);
            }
        }
        
        public static string Initator {
            get {
                return ResourceManager.GetString("Initator", resourceCulture);
            }
        }
        
        public static string InitiatorHeader {
            get {
                return ResourceManager.GetString("InitiatorHeader", resourceCulture);
            }
        }
        
        public static string InitiatorId {
            get {
                return ResourceManager.GetString("InitiatorId", resourceCulture);
            }
        }
        
        public static string InPast {
            get {
                return ResourceManager.GetString("InPast", resourceCulture);
            }
        }
        
        public static string InvalidDayOfWeek {
            get {
                return ResourceManager.GetString("InvalidDayOfWeek", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionInstanse {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionInstanse", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionMultiPage {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionMultiPage", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionNavigationManager {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionNavigationManager", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionNavigationManagerPilot {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionNavigationManagerPilot", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionNoneColumnType {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionNoneColumnType", resourceCulture);
            }
        }
        
        public static string InvalidOperationExceptionNoneColumnTypeNetwork {
            get {
                return ResourceManager.GetString("InvalidOperationExceptionNoneColumnTypeNetwork", resourceCulture);
            }
        }
        
        public static string InvolveChiefs {
            get {
                return ResourceManager.GetString("InvolveChiefs", resourceCulture);
            }
        }
        
        public static string InvolveEngineers {
            get {
                return ResourceManager.GetString("InvolveEngineers", resourceCulture);
            }
        }
        
        public static string InvolveGIPs {
            get {
                return ResourceManager.GetString("InvolveGIPs", resourceCulture);
            }
        }
        
        public static string InWork {
            get {
                return ResourceManager.GetString("InWork", resourceCulture);
            }
        }
        
        public static string IResponsible {
            get {
                return ResourceManager.GetString("IResponsible", resourceCulture);
            }
        }
        
        public static string IsFinished {
            get {
                return ResourceManager.GetString("IsFinished", resourceCulture);
            }
        }
        
        public static string IsNotLinkedTask {
            get {
                return ResourceManager.GetString("IsNotLinkedTask", resourceCulture);
            }
        }
        
        public static string IsNotStartedTask {
            get {
                return ResourceManager.GetString("IsNotStartedTask", resourceCulture);
            }
        }
        
        public static string IsRemoved {
            get {
                return ResourceManager.GetString("IsRemoved", resourceCulture);
            }
        }
        
        public static string Issued {
            get {
                return ResourceManager.GetString("Issued", resourceCulture);
            }
        }
        
        public static string IssueTask {
            get {
                return ResourceManager.GetString("IssueTask", resourceCulture);
            }
        }
        
        public static string Journal {
            get {
                return ResourceManager.GetString("Journal", resourceCulture);
            }
        }
        
        public static string Journals {
            get {
                return ResourceManager.GetString("Journals", resourceCulture);
            }
        }
        
        public static string LagHeader {
            get {
                return ResourceManager.GetString("LagHeader", resourceCulture);
            }
        }
        
        public static string Language {
            get {
                return ResourceManager.GetString("Language", resourceCulture);
            }
        }
        
        public static string LanguageSettings {
            get {
                return ResourceManager.GetString("LanguageSettings", resourceCulture);
            }
        }
        
        public static string LastMonth {
            get {
                return ResourceManager.GetString("LastMonth", resourceCulture);
            }
        }

        public static string LastWeek {
            get {
                return ResourceManager.GetString("LastWeek", resourceCulture);
            }
        }
        
        public static string Launch {
            get {
                return ResourceManager.GetString("Launch", resourceCulture);
            }
        }
        
        public static string Layout {
            get {
                return ResourceManager.GetString("Layout", resourceCulture);
            }
        }
        
        public static string LayoutAdd {
            get {
                return ResourceManager.GetString("LayoutAdd", resourceCulture);
            }
        }
        
        public static string LayoutAddTitle {
            get {
                return ResourceManager.GetString("LayoutAddTitle", resourceCulture);
            }
        }
        
        public static string LayoutCreateGlobal {
            get {
                return ResourceManager.GetString("LayoutCreateGlobal", resourceCulture);
            }
        }
        
        public static string LayoutCreateLocal {
            get {
                return ResourceManager.GetString("LayoutCreateLocal", resourceCulture);
            }
        }
        
        public static string LayoutCreateOptions {
            get {
                return ResourceManager.GetString("LayoutCreateOptions", resourceCulture);
            }
        }
        
        public static string LayoutDelete {
            get {
                return ResourceManager.GetString("LayoutDelete", resourceCulture);
            }
        }
        
        public static string LayoutDeleteGlobalConfirm {
            get {
                return ResourceManager.GetString("LayoutDeleteGlobalConfirm", resourceCulture);
            }
        }
        
        public static string LayoutDeleteLocalConfirm {
            get {
                return ResourceManager.GetString("LayoutDeleteLocalConfirm", resourceCulture);
            }
        }
        
        public static string LayoutNameCannotBeEmpty {
            get {
                return ResourceManager.GetString("LayoutNameCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string LayoutNameGlobalAlreadyExists {
            get {
                return ResourceManager.GetString("LayoutNameGlobalAlreadyExists", resourceCulture);
            }
        }
        
        public static string LayoutNameLocalAlreadyExists {
            get {
                return ResourceManager.GetString("LayoutNameLocalAlreadyExists", resourceCulture);
            }
        }
        
        public static string LayoutNameNotValid {
            get {
                return ResourceManager.GetString("LayoutNameNotValid", resourceCulture);
            }
        }
        
        public static string LayoutNameTooLong {
            get {
                return ResourceManager.GetString("LayoutNameTooLong", resourceCulture);
            }
        }
        
        public static string Layouts {
            get {
                return ResourceManager.GetString("Layouts", resourceCulture);
            }
        }
        
        public static string LayoutSave {
            get {
                return ResourceManager.GetString("LayoutSave", resourceCulture);
            }
        }
        
        public static string LayoutSaveBeforeApplyConfirm {
            get {
                return ResourceManager.GetString("LayoutSaveBeforeApplyConfirm", resourceCulture);
            }
        }
        
        public static string LayoutSaveOverride {
            get {
                return ResourceManager.GetString("LayoutSaveOverride", resourceCulture);
            }
        }
        
        public static string Left {
            get {
                return ResourceManager.GetString("Left", resourceCulture);
            }
        }
        
        public static string LessNDaysBeforeEnd {
            get {
                return ResourceManager.GetString("LessNDaysBeforeEnd", resourceCulture);
            }
        }
        
        public static string LessSevenDaysBeforeEnd {
            get {
                return ResourceManager.GetString("LessSevenDaysBeforeEnd", resourceCulture);
            }
        }
        
        public static string LevelingResources {
            get {
                return ResourceManager.GetString("LevelingResources", resourceCulture);
            }
        }
        
        public static string LevelResources {
            get {
                return ResourceManager.GetString("LevelResources", resourceCulture);
            }
        }
        
        public static string LicenseCountOverflowLicenseError {
            get {
                return ResourceManager.GetString("LicenseCountOverflowLicenseError", resourceCulture);
            }
        }
        
        public static string LicenseHasNotFoundLicenseError {
            get {
                return ResourceManager.GetString("LicenseHasNotFoundLicenseError", resourceCulture);
            }
        }
        
        public static string LicenseIsExpiredLicenseError {
            get {
                return ResourceManager.GetString("LicenseIsExpiredLicenseError", resourceCulture);
            }
        }
        
        public static string LimitedEditing {
            get {
                return ResourceManager.GetString("LimitedEditing", resourceCulture);
            }
        }
        
        public static string LinkWithTask {
            get {
                return ResourceManager.GetString("LinkWithTask", resourceCulture);
            }
        }
        
        public static string LoadActualPlansError {
            get {
                return ResourceManager.GetString("LoadActualPlansError", resourceCulture);
            }
        }
        
        public static string LoadActualPlansErrorNetwork {
            get {
                return ResourceManager.GetString("LoadActualPlansErrorNetwork", resourceCulture);
            }
        }
        
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }
        
        public static string LoadPlanFailed {
            get {
                return ResourceManager.GetString("LoadPlanFailed", resourceCulture);
            }
        }
        
        public static string LoadPlanFailedNetwork {
            get {
                return ResourceManager.GetString("LoadPlanFailedNetwork", resourceCulture);
            }
        }
        
        public static string LoadPlanFromSourceError {
            get {
                return ResourceManager.GetString("LoadPlanFromSourceError", resourceCulture);
            }
        }
        
        public static string LocalLayouts {
            get {
                return ResourceManager.GetString("LocalLayouts", resourceCulture);
            }
        }
        
        public static string LogDir {
            get {
                return ResourceManager.GetString("LogDir", resourceCulture);
            }
        }
        
        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }

        public static string LoginAlert1 {
            get {
                return ResourceManager.GetString("LoginAlert1", resourceCulture);
            }
        }

        public static string LoginAlert2 {
            get {
                return ResourceManager.GetString("LoginAlert2", resourceCulture);
            }
        }
        
        public static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        public static string LoginHeader {
            get {
                return ResourceManager.GetString("LoginHeader", resourceCulture);
            }
        }
        
        public static string Main {
            get {
                return ResourceManager.GetString("Main", resourceCulture);
            }
        }

        public static string ManualCostHeader {
            get {
                return ResourceManager.GetString("ManualCostHeader", resourceCulture);
            }
        }
        
        public static string ManualPlanMode {
            get {
                return ResourceManager.GetString("ManualPlanMode", resourceCulture);
            }
        }

        public static string ManualRealCostHeader {
            get {
                return ResourceManager.GetString("ManualRealCostHeader", resourceCulture);
            }
        }
        
        public static string MaximizeWindow {
            get {
                return ResourceManager.GetString("MaximizeWindow", resourceCulture);
            }
        }
        
        public static string MaximizeWorks {
            get {
                return ResourceManager.GetString("MaximizeWorks", resourceCulture);
            }
        }
        
        public static string Messages {
            get {
                return ResourceManager.GetString("Messages", resourceCulture);
            }
        }
        
        public static string Milestone {
            get {
                return ResourceManager.GetString("Milestone", resourceCulture);
            }
        }
        
        public static string MilestoneTaskName {
            get {
                return ResourceManager.GetString("MilestoneTaskName", resourceCulture);
            }
        }
        
        public static string MilestoneTasksFilter {
            get {
                return ResourceManager.GetString("MilestoneTasksFilter", resourceCulture);
            }
        }

        public static string Millimeter {
            get {
                return ResourceManager.GetString("Millimeter", resourceCulture);
            }
        }
        
        public static string Min {
            get {
                return ResourceManager.GetString("Min", resourceCulture);
            }
        }

        public static string Mine {
            get {
                return ResourceManager.GetString("Mine", resourceCulture);
            }
        }

        public static string Minimize {
            get {
                return ResourceManager.GetString("Minimize", resourceCulture);
            }
        }
        
        public static string MinimizeWorks {
            get {
                return ResourceManager.GetString("MinimizeWorks", resourceCulture);
            }
        }
        
        public static string MissDepartmentEmployee {
            get {
                return ResourceManager.GetString("MissDepartmentEmployee", resourceCulture);
            }
        }
        
        public static string MissLeader {
            get {
                return ResourceManager.GetString("MissLeader", resourceCulture);
            }
        }
        
        public static string MissResource {
            get {
                return ResourceManager.GetString("MissResource", resourceCulture);
            }
        }
        
        public static string ModificationTimeHeader {
            get {
                return ResourceManager.GetString("ModificationTimeHeader", resourceCulture);
            }
        }
    }
}
