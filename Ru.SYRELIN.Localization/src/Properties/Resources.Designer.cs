namespace Ru.SYRELIN.Localization.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ru.SYRELIN.Localization.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string AboutPlanningModule {
            get {
                return ResourceManager.GetString("AboutPlanningModule", resourceCulture);
            }
        }
        
        public static string AcceptanceCertificateNumberError {
            get {
                return ResourceManager.GetString("AcceptanceCertificateNumberError", resourceCulture);
            }
        }
        
        public static string AccessHeader {
            get {
                return ResourceManager.GetString("AccessHeader", resourceCulture);
            }
        }
        
        public static string AccessPlanDenied {
            get {
                return ResourceManager.GetString("AccessPlanDenied", resourceCulture);
            }
        }
        
        public static string AccessPlanDeniedNetwork {
            get {
                return ResourceManager.GetString("AccessPlanDeniedNetwork", resourceCulture);
            }
        }
        
        public static string AccessRightsNotAssigned {
            get {
                return ResourceManager.GetString("AccessRightsNotAssigned", resourceCulture);
            }
        }
        
        public static string AccessToFileDenied {
            get {
                return ResourceManager.GetString("AccessToFileDenied", resourceCulture);
            }
        }
        
        public static string AccessToFileFailed {
            get {
                return ResourceManager.GetString("AccessToFileFailed", resourceCulture);
            }
        }
        
        public static string ActiveTasksFilter {
            get {
                return ResourceManager.GetString("ActiveTasksFilter", resourceCulture);
            }
        }
        
        public static string ActivityLevel {
            get {
                return ResourceManager.GetString("ActivityLevel", resourceCulture);
            }
        }
        
        public static string Actual {
            get {
                return ResourceManager.GetString("Actual", resourceCulture);
            }
        }
        
        public static string Actual1 {
            get {
                return ResourceManager.GetString("Actual1", resourceCulture);
            }
        }
        
        public static string ActualEffortHeader {
            get {
                return ResourceManager.GetString("ActualEffortHeader", resourceCulture);
            }
        }
        
        public static string ActualEndHeader {
            get {
                return ResourceManager.GetString("ActualEndHeader", resourceCulture);
            }
        }
        
        public static string ActualProgress {
            get {
                return ResourceManager.GetString("ActualProgress", resourceCulture);
            }
        }
        
        public static string ActualStartHeader {
            get {
                return ResourceManager.GetString("ActualStartHeader", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string AddDocuments {
            get {
                return ResourceManager.GetString("AddDocuments", resourceCulture);
            }
        }
        
        public static string AddFiles {
            get {
                return ResourceManager.GetString("AddFiles", resourceCulture);
            }
        }
        
        public static string AddingDate {
            get {
                return ResourceManager.GetString("AddingDate", resourceCulture);
            }
        }
        
        public static string AddPlan {
            get {
                return ResourceManager.GetString("AddPlan", resourceCulture);
            }
        }
        
        public static string AddPlanNetwork {
            get {
                return ResourceManager.GetString("AddPlanNetwork", resourceCulture);
            }
        }
        
        public static string AddProjectStructureTitle {
            get {
                return ResourceManager.GetString("AddProjectStructureTitle", resourceCulture);
            }
        }
        
        public static string AddProjectTitle {
            get {
                return ResourceManager.GetString("AddProjectTitle", resourceCulture);
            }
        }
        
        public static string AddSummaryWork {
            get {
                return ResourceManager.GetString("AddSummaryWork", resourceCulture);
            }
        }
        
        public static string AddTemplate {
            get {
                return ResourceManager.GetString("AddTemplate", resourceCulture);
            }
        }
        
        public static string AddWork {
            get {
                return ResourceManager.GetString("AddWork", resourceCulture);
            }
        }
        
        public static string AdminRoleName {
            get {
                return ResourceManager.GetString("AdminRoleName", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AllActivities {
            get {
                return ResourceManager.GetString("AllActivities", resourceCulture);
            }
        }
        
        public static string AllProjects {
            get {
                return ResourceManager.GetString("AllProjects", resourceCulture);
            }
        }
        
        public static string AllWorks {
            get {
                return ResourceManager.GetString("AllWorks", resourceCulture);
            }
        }
        
        public static string AllWorksForSelectedResources {
            get {
                return ResourceManager.GetString("AllWorksForSelectedResources", resourceCulture);
            }
        }
        
        public static string AlreadyExist {
            get {
                return ResourceManager.GetString("AlreadyExist", resourceCulture);
            }
        }
        
        public static string ApplyingLayout {
            get {
                return ResourceManager.GetString("ApplyingLayout", resourceCulture);
            }
        }
        
        public static string ApprovedPlan {
            get {
                return ResourceManager.GetString("ApprovedPlan", resourceCulture);
            }
        }
        
        public static string ApprovedPlanNetwork {
            get {
                return ResourceManager.GetString("ApprovedPlanNetwork", resourceCulture);
            }
        }
        
        public static string Archive {
            get {
                return ResourceManager.GetString("Archive", resourceCulture);
            }
        }
        
        public static string ArchivedHeader {
            get {
                return ResourceManager.GetString("ArchivedHeader", resourceCulture);
            }
        }
        
        public static string ArgumentExceptionUnknownType {
            get {
                return ResourceManager.GetString("ArgumentExceptionUnknownType", resourceCulture);
            }
        }
        
        public static string AssignRoleForGroupConfirm {
            get {
                return ResourceManager.GetString("AssignRoleForGroupConfirm", resourceCulture);
            }
        }
        
        public static string AssignRolesForGroupConfirm {
            get {
                return ResourceManager.GetString("AssignRolesForGroupConfirm", resourceCulture);
            }
        }
        
        public static string AttachedByOtherUserQuestion {
            get {
                return ResourceManager.GetString("AttachedByOtherUserQuestion", resourceCulture);
            }
        }
        
        public static string AttachedPlan {
            get {
                return ResourceManager.GetString("AttachedPlan", resourceCulture);
            }
        }
        
        public static string AttachedPlanNetwork {
            get {
                return ResourceManager.GetString("AttachedPlanNetwork", resourceCulture);
            }
        }
        
        public static string AttachFailed {
            get {
                return ResourceManager.GetString("AttachFailed", resourceCulture);
            }
        }
        
        public static string AttachFailed2 {
            get {
                return ResourceManager.GetString("AttachFailed2", resourceCulture);
            }
        }
        
        public static string AttachmentError {
            get {
                return ResourceManager.GetString("AttachmentError", resourceCulture);
            }
        }
        
        public static string AttachmentErrorInfo {
            get {
                return ResourceManager.GetString("AttachmentErrorInfo", resourceCulture);
            }
        }
        
        public static string AttachmentsErrorInfo {
            get {
                return ResourceManager.GetString("AttachmentsErrorInfo", resourceCulture);
            }
        }
        
        public static string AutoPlanMode {
            get {
                return ResourceManager.GetString("AutoPlanMode", resourceCulture);
            }
        }
        
        public static string BackTaskToCompletion {
            get {
                return ResourceManager.GetString("BackTaskToCompletion", resourceCulture);
            }
        }
        
        public static string BackTaskToPlanningToCompletion {
            get {
                return ResourceManager.GetString("BackTaskToPlanningToCompletion", resourceCulture);
            }
        }
        
        public static string BackToCompletion {
            get {
                return ResourceManager.GetString("BackToCompletion", resourceCulture);
            }
        }
        
        public static string BaseCostHeader {
            get {
                return ResourceManager.GetString("BaseCostHeader", resourceCulture);
            }
        }
        
        public static string BaseEffortHeader {
            get {
                return ResourceManager.GetString("BaseEffortHeader", resourceCulture);
            }
        }
        
        public static string BaseEndHeader {
            get {
                return ResourceManager.GetString("BaseEndHeader", resourceCulture);
            }
        }
        
        public static string BasePlansHeader {
            get {
                return ResourceManager.GetString("BasePlansHeader", resourceCulture);
            }
        }
        
        public static string BaseStartHeader {
            get {
                return ResourceManager.GetString("BaseStartHeader", resourceCulture);
            }
        }
        
        public static string Basket {
            get {
                return ResourceManager.GetString("Basket", resourceCulture);
            }
        }
        
        public static string BindWorks {
            get {
                return ResourceManager.GetString("BindWorks", resourceCulture);
            }
        }
        
        public static string BlockedDocByUser {
            get {
                return ResourceManager.GetString("BlockedDocByUser", resourceCulture);
            }
        }
        
        public static string BreakLink {
            get {
                return ResourceManager.GetString("BreakLink", resourceCulture);
            }
        }
        
        public static string Cancelation {
            get {
                return ResourceManager.GetString("Cancelation", resourceCulture);
            }
        }
        
        public static string CancelDismiss {
            get {
                return ResourceManager.GetString("CancelDismiss", resourceCulture);
            }
        }
        
        public static string CannotAssignCompanyAsExecutor {
            get {
                return ResourceManager.GetString("CannotAssignCompanyAsExecutor", resourceCulture);
            }
        }
        
        public static string CannotAssignDepartmentWithoutChiefAsExecutor {
            get {
                return ResourceManager.GetString("CannotAssignDepartmentWithoutChiefAsExecutor", resourceCulture);
            }
        }
        
        public static string CannotAssignPostAsExecutor {
            get {
                return ResourceManager.GetString("CannotAssignPostAsExecutor", resourceCulture);
            }
        }
        
        public static string CannotAssignResourceByEffort {
            get {
                return ResourceManager.GetString("CannotAssignResourceByEffort", resourceCulture);
            }
        }
        
        public static string CannotAssignResourceByStartTime {
            get {
                return ResourceManager.GetString("CannotAssignResourceByStartTime", resourceCulture);
            }
        }
        
        public static string CannotAttachFile {
            get {
                return ResourceManager.GetString("CannotAttachFile", resourceCulture);
            }
        }
        
        public static string CannotAttachFiles {
            get {
                return ResourceManager.GetString("CannotAttachFiles", resourceCulture);
            }
        }
        
        public static string CannotLoadSubplan {
            get {
                return ResourceManager.GetString("CannotLoadSubplan", resourceCulture);
            }
        }
        
        public static string CannotLoadSubplanNetwork {
            get {
                return ResourceManager.GetString("CannotLoadSubplanNetwork", resourceCulture);
            }
        }
        
        public static string CannotUnassignAdminRoleMyself {
            get {
                return ResourceManager.GetString("CannotUnassignAdminRoleMyself", resourceCulture);
            }
        }
        
        public static string CannotUnassignAdminRolePilotDatabase {
            get {
                return ResourceManager.GetString("CannotUnassignAdminRolePilotDatabase", resourceCulture);
            }
        }
        
        public static string CannotUnassignResourceByEffort {
            get {
                return ResourceManager.GetString("CannotUnassignResourceByEffort", resourceCulture);
            }
        }
        
        public static string CannotUnassignResourceByStartTime {
            get {
                return ResourceManager.GetString("CannotUnassignResourceByStartTime", resourceCulture);
            }
        }
        
        public static string ChangeTask {
            get {
                return ResourceManager.GetString("ChangeTask", resourceCulture);
            }
        }
        
        public static string CheckPlanOutFailed {
            get {
                return ResourceManager.GetString("CheckPlanOutFailed", resourceCulture);
            }
        }
        
        public static string CheckPlanOutFailedNetwork {
            get {
                return ResourceManager.GetString("CheckPlanOutFailedNetwork", resourceCulture);
            }
        }
        
        public static string Chief1 {
            get {
                return ResourceManager.GetString("Chief1", resourceCulture);
            }
        }
        
        public static string ChooseResources {
            get {
                return ResourceManager.GetString("ChooseResources", resourceCulture);
            }
        }
        
        public static string ClearActiveUsersMessage {
            get {
                return ResourceManager.GetString("ClearActiveUsersMessage", resourceCulture);
            }
        }
        
        public static string CollapseAll {
            get {
                return ResourceManager.GetString("CollapseAll", resourceCulture);
            }
        }
        
        public static string CompleteAllTasks {
            get {
                return ResourceManager.GetString("CompleteAllTasks", resourceCulture);
            }
        }
        
        public static string CompletedTasksFilter {
            get {
                return ResourceManager.GetString("CompletedTasksFilter", resourceCulture);
            }
        }
        
        public static string CompleteHeader {
            get {
                return ResourceManager.GetString("CompleteHeader", resourceCulture);
            }
        }
        
        public static string CompleteHeader1 {
            get {
                return ResourceManager.GetString("CompleteHeader1", resourceCulture);
            }
        }
        
        public static string CompleteHeader2 {
            get {
                return ResourceManager.GetString("CompleteHeader2", resourceCulture);
            }
        }
        
        public static string Confirm {
            get {
                return ResourceManager.GetString("Confirm", resourceCulture);
            }
        }
        
        public static string ConfirmFinished {
            get {
                return ResourceManager.GetString("ConfirmFinished", resourceCulture);
            }
        }
        
        public static string ConfirmFinishedTask {
            get {
                return ResourceManager.GetString("ConfirmFinishedTask", resourceCulture);
            }
        }
        
        public static string ConfirmFinishedTaskToPlanning {
            get {
                return ResourceManager.GetString("ConfirmFinishedTaskToPlanning", resourceCulture);
            }
        }
        
        public static string ConfirmRemoveDependencyOnCorrection {
            get {
                return ResourceManager.GetString("ConfirmRemoveDependencyOnCorrection", resourceCulture);
            }
        }
        
        public static string ConfirmRemoveDependencyOnLeveling {
            get {
                return ResourceManager.GetString("ConfirmRemoveDependencyOnLeveling", resourceCulture);
            }
        }
        
        public static string ContinueStopTask {
            get {
                return ResourceManager.GetString("ContinueStopTask", resourceCulture);
            }
        }
        
        public static string Copy1 {
            get {
                return ResourceManager.GetString("Copy1", resourceCulture);
            }
        }
        
        public static string Copyright {
            get {
                return ResourceManager.GetString("Copyright", resourceCulture);
            }
        }
        
        public static string Correspondence {
            get {
                return ResourceManager.GetString("Correspondence", resourceCulture);
            }
        }
        
        public static string Cost {
            get {
                return ResourceManager.GetString("Cost", resourceCulture);
            }
        }
        
        public static string CostHeader {
            get {
                return ResourceManager.GetString("CostHeader", resourceCulture);
            }
        }
        
        public static string CountWorksInPlan {
            get {
                return ResourceManager.GetString("CountWorksInPlan", resourceCulture);
            }
        }
        
        public static string CountWorksInPlanNetwork {
            get {
                return ResourceManager.GetString("CountWorksInPlanNetwork", resourceCulture);
            }
        }
        
        public static string CreateGlobalObjectError2 {
            get {
                return ResourceManager.GetString("CreateGlobalObjectError2", resourceCulture);
            }
        }
        
        public static string CriticalTimeHeader {
            get {
                return ResourceManager.GetString("CriticalTimeHeader", resourceCulture);
            }
        }
        
        public static string CurrentUserNotFound {
            get {
                return ResourceManager.GetString("CurrentUserNotFound", resourceCulture);
            }
        }
        
        public static string CurrentUserNotLoaded {
            get {
                return ResourceManager.GetString("CurrentUserNotLoaded", resourceCulture);
            }
        }
        
        public static string CurrentUsersHeader {
            get {
                return ResourceManager.GetString("CurrentUsersHeader", resourceCulture);
            }
        }
        
        public static string Cut {
            get {
                return ResourceManager.GetString("Cut", resourceCulture);
            }
        }
        
        public static string DashBoard {
            get {
                return ResourceManager.GetString("DashBoard", resourceCulture);
            }
        }
        
        public static string Date {
            get {
                return ResourceManager.GetString("Date", resourceCulture);
            }
        }
        
        public static string DateFormat {
            get {
                return ResourceManager.GetString("DateFormat", resourceCulture);
            }
        }
        
        public static string Day {
            get {
                return ResourceManager.GetString("Day", resourceCulture);
            }
        }
        
        public static string Day2 {
            get {
                return ResourceManager.GetString("Day2", resourceCulture);
            }
        }
        
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        public static string DbVersionLess {
            get {
                return ResourceManager.GetString("DbVersionLess", resourceCulture);
            }
        }
        
        public static string DecreaseLevel {
            get {
                return ResourceManager.GetString("DecreaseLevel", resourceCulture);
            }
        }
        
        public static string DefaultLayout {
            get {
                return ResourceManager.GetString("DefaultLayout", resourceCulture);
            }
        }
        
        public static string DefaultRoleName {
            get {
                return ResourceManager.GetString("DefaultRoleName", resourceCulture);
            }
        }
        
        public static string DeleteDependency {
            get {
                return ResourceManager.GetString("DeleteDependency", resourceCulture);
            }
        }
        
        public static string DeletedHeader {
            get {
                return ResourceManager.GetString("DeletedHeader", resourceCulture);
            }
        }
        
        public static string DeletedPlanWarningMessagePart1 {
            get {
                return ResourceManager.GetString("DeletedPlanWarningMessagePart1", resourceCulture);
            }
        }
        
        public static string DeletedPlanWarningMessagePart1Network {
            get {
                return ResourceManager.GetString("DeletedPlanWarningMessagePart1Network", resourceCulture);
            }
        }
        
        public static string DeletedPlanWarningMessagePart2 {
            get {
                return ResourceManager.GetString("DeletedPlanWarningMessagePart2", resourceCulture);
            }
        }
        
        public static string DeleteRoleConfirm {
            get {
                return ResourceManager.GetString("DeleteRoleConfirm", resourceCulture);
            }
        }
        
        public static string Department1 {
            get {
                return ResourceManager.GetString("Department1", resourceCulture);
            }
        }
        
        public static string DescriptionHeader {
            get {
                return ResourceManager.GetString("DescriptionHeader", resourceCulture);
            }
        }
        
        public static string DescriptionHeader1 {
            get {
                return ResourceManager.GetString("DescriptionHeader1", resourceCulture);
            }
        }
        
        public static string DeserializePlanError {
            get {
                return ResourceManager.GetString("DeserializePlanError", resourceCulture);
            }
        }
        
        public static string DeserializePlanErrorNetwork {
            get {
                return ResourceManager.GetString("DeserializePlanErrorNetwork", resourceCulture);
            }
        }
        
        public static string DirectoryNotFoundExceptionReportBuilder {
            get {
                return ResourceManager.GetString("DirectoryNotFoundExceptionReportBuilder", resourceCulture);
            }
        }
        
        public static string Dismiss {
            get {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }
        
        public static string Dismissed {
            get {
                return ResourceManager.GetString("Dismissed", resourceCulture);
            }
        }
        
        public static string DocumentPreparation1 {
            get {
                return ResourceManager.GetString("DocumentPreparation1", resourceCulture);
            }
        }
        
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        public static string DontHaveAdminRole {
            get {
                return ResourceManager.GetString("DontHaveAdminRole", resourceCulture);
            }
        }
        
        public static string DoubleType {
            get {
                return ResourceManager.GetString("DoubleType", resourceCulture);
            }
        }
        
        public static string DurationHeader {
            get {
                return ResourceManager.GetString("DurationHeader", resourceCulture);
            }
        }
        
        public static string EAM {
            get {
                return ResourceManager.GetString("EAM", resourceCulture);
            }
        }
        
        public static string EditWork {
            get {
                return ResourceManager.GetString("EditWork", resourceCulture);
            }
        }
        
        public static string EffortHeader {
            get {
                return ResourceManager.GetString("EffortHeader", resourceCulture);
            }
        }
        
        public static string EmployeesLoad {
            get {
                return ResourceManager.GetString("EmployeesLoad", resourceCulture);
            }
        }
        
        public static string EmployeesTimeSheets {
            get {
                return ResourceManager.GetString("EmployeesTimeSheets", resourceCulture);
            }
        }
        
        public static string EndDateHeader {
            get {
                return ResourceManager.GetString("EndDateHeader", resourceCulture);
            }
        }
        
        public static string EndHeader {
            get {
                return ResourceManager.GetString("EndHeader", resourceCulture);
            }
        }
        
        public static string EndTimeHeader {
            get {
                return ResourceManager.GetString("EndTimeHeader", resourceCulture);
            }
        }
        
        public static string EnterValue {
            get {
                return ResourceManager.GetString("EnterValue", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string ErrorCheckValue {
            get {
                return ResourceManager.GetString("ErrorCheckValue", resourceCulture);
            }
        }
        
        public static string ErrorConvert {
            get {
                return ResourceManager.GetString("ErrorConvert", resourceCulture);
            }
        }
        
        public static string ErrorCreateCopyPlan {
            get {
                return ResourceManager.GetString("ErrorCreateCopyPlan", resourceCulture);
            }
        }
        
        public static string ErrorCreateCopyPlanNetwork {
            get {
                return ResourceManager.GetString("ErrorCreateCopyPlanNetwork", resourceCulture);
            }
        }
        
        public static string ErrorGiveTask {
            get {
                return ResourceManager.GetString("ErrorGiveTask", resourceCulture);
            }
        }
        
        public static string ErrorGiveTaskNotUser {
            get {
                return ResourceManager.GetString("ErrorGiveTaskNotUser", resourceCulture);
            }
        }
        
        public static string ExecutorHeader {
            get {
                return ResourceManager.GetString("ExecutorHeader", resourceCulture);
            }
        }
        
        public static string ExpandAll {
            get {
                return ResourceManager.GetString("ExpandAll", resourceCulture);
            }
        }
        
        public static string ExportDataVersionError {
            get {
                return ResourceManager.GetString("ExportDataVersionError", resourceCulture);
            }
        }
        
        public static string ExportToMSExcel {
            get {
                return ResourceManager.GetString("ExportToMSExcel", resourceCulture);
            }
        }
        
        public static string ExportToMSProject {
            get {
                return ResourceManager.GetString("ExportToMSProject", resourceCulture);
            }
        }
        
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
        
        public static string NorrovioAllWorks {
            get {
                return ResourceManager.GetString("NorrovioAllWorks", resourceCulture);
            }
        }
        
        public static string PlanWorkModeCantBeZeroNetwork {
            get {
                return ResourceManager.GetString("PlanWorkModeCantBeZeroNetwork", resourceCulture);
            }
        }
        
        public static string PredecessorsHeader {
            get {
                return ResourceManager.GetString("PredecessorsHeader", resourceCulture);
            }
        }
        
        public static string PreviewPreparation {
            get {
                return ResourceManager.GetString("PreviewPreparation", resourceCulture);
            }
        }
        
        public static string Print {
            get {
                return ResourceManager.GetString("Print", resourceCulture);
            }
        }
        
        public static string PriorityHeader {
            get {
                return ResourceManager.GetString("PriorityHeader", resourceCulture);
            }
        }
        
        public static string ProgressHeader {
            get {
                return ResourceManager.GetString("ProgressHeader", resourceCulture);
            }
        }
        
        public static string ProgressReporter {
            get {
                return ResourceManager.GetString("ProgressReporter", resourceCulture);
            }
        }
        
        public static string ProjectHeader {
            get {
                return ResourceManager.GetString("ProjectHeader", resourceCulture);
            }
        }
        
        public static string ProjectPropertiesTitle {
            get {
                return ResourceManager.GetString("ProjectPropertiesTitle", resourceCulture);
            }
        }
        
        public static string ProjectStructureHeader {
            get {
                return ResourceManager.GetString("ProjectStructureHeader", resourceCulture);
            }
        }
        
        public static string ProjectStructurePropertiesTitle {
            get {
                return ResourceManager.GetString("ProjectStructurePropertiesTitle", resourceCulture);
            }
        }
        
        public static string ProjectStructureTitle {
            get {
                return ResourceManager.GetString("ProjectStructureTitle", resourceCulture);
            }
        }
        
        public static string ProjectTitle {
            get {
                return ResourceManager.GetString("ProjectTitle", resourceCulture);
            }
        }
        
        public static string PropertiesHeader {
            get {
                return ResourceManager.GetString("PropertiesHeader", resourceCulture);
            }
        }
        
        public static string Quarter {
            get {
                return ResourceManager.GetString("Quarter", resourceCulture);
            }
        }
        
        public static string QuarterlyReport {
            get {
                return ResourceManager.GetString("QuarterlyReport", resourceCulture);
            }
        }
        
        public static string RateHeader {
            get {
                return ResourceManager.GetString("RateHeader", resourceCulture);
            }
        }
        
        public static string ReadOnly {
            get {
                return ResourceManager.GetString("ReadOnly", resourceCulture);
            }
        }
        
        public static string RealCostHeader {
            get {
                return ResourceManager.GetString("RealCostHeader", resourceCulture);
            }
        }
        
        public static string RealCostHeader2 {
            get {
                return ResourceManager.GetString("RealCostHeader2", resourceCulture);
            }
        }
        
        public static string RecordDate {
            get {
                return ResourceManager.GetString("RecordDate", resourceCulture);
            }
        }
        
        public static string RemarkHeader {
            get {
                return ResourceManager.GetString("RemarkHeader", resourceCulture);
            }
        }
        
        public static string Remove {
            get {
                return ResourceManager.GetString("Remove", resourceCulture);
            }
        }
        
        public static string RemoveCustomField {
            get {
                return ResourceManager.GetString("RemoveCustomField", resourceCulture);
            }
        }
        
        public static string RemoveCustomFieldTitle {
            get {
                return ResourceManager.GetString("RemoveCustomFieldTitle", resourceCulture);
            }
        }
        
        public static string RemoveProjectConfirm {
            get {
                return ResourceManager.GetString("RemoveProjectConfirm", resourceCulture);
            }
        }
        
        public static string RemoveProjectStructureConfirm {
            get {
                return ResourceManager.GetString("RemoveProjectStructureConfirm", resourceCulture);
            }
        }
        
        public static string RemoveProjectStructureTitle {
            get {
                return ResourceManager.GetString("RemoveProjectStructureTitle", resourceCulture);
            }
        }
        
        public static string RemoveProjectTitle {
            get {
                return ResourceManager.GetString("RemoveProjectTitle", resourceCulture);
            }
        }
        
        public static string RemoveResources {
            get {
                return ResourceManager.GetString("RemoveResources", resourceCulture);
            }
        }
        
        public static string RemoveWork {
            get {
                return ResourceManager.GetString("RemoveWork", resourceCulture);
            }
        }
        
        public static string RemovingCalendar {
            get {
                return ResourceManager.GetString("RemovingCalendar", resourceCulture);
            }
        }
        
        public static string RemovingCalendarQuestion {
            get {
                return ResourceManager.GetString("RemovingCalendarQuestion", resourceCulture);
            }
        }
        
        public static string ReportBuilderNotFoundException {
            get {
                return ResourceManager.GetString("ReportBuilderNotFoundException", resourceCulture);
            }
        }
        
        public static string Reporting {
            get {
                return ResourceManager.GetString("Reporting", resourceCulture);
            }
        }
        
        public static string ResetRealWorkDataAlert {
            get {
                return ResourceManager.GetString("ResetRealWorkDataAlert", resourceCulture);
            }
        }
        
        public static string ResourceCacheNotLoaded {
            get {
                return ResourceManager.GetString("ResourceCacheNotLoaded", resourceCulture);
            }
        }
        
        public static string ResourceHeader {
            get {
                return ResourceManager.GetString("ResourceHeader", resourceCulture);
            }
        }
        
        public static string ResourceId {
            get {
                return ResourceManager.GetString("ResourceId", resourceCulture);
            }
        }
        
        public static string Resources1 {
            get {
                return ResourceManager.GetString("Resources1", resourceCulture);
            }
        }
        
        public static string ResourceScheduleRemovingMessage {
            get {
                return ResourceManager.GetString("ResourceScheduleRemovingMessage", resourceCulture);
            }
        }
        
        public static string ResourceScheduleRemovingMessageNetwork {
            get {
                return ResourceManager.GetString("ResourceScheduleRemovingMessageNetwork", resourceCulture);
            }
        }
        
        public static string ResourcesEmptyError {
            get {
                return ResourceManager.GetString("ResourcesEmptyError", resourceCulture);
            }
        }
        
        public static string ResourcesUsageListException {
            get {
                return ResourceManager.GetString("ResourcesUsageListException", resourceCulture);
            }
        }
        
        public static string ResourcesUsageListExceptionNetwork {
            get {
                return ResourceManager.GetString("ResourcesUsageListExceptionNetwork", resourceCulture);
            }
        }
        
        public static string ResponsibleHeader {
            get {
                return ResourceManager.GetString("ResponsibleHeader", resourceCulture);
            }
        }
        
        public static string ResponsibleId {
            get {
                return ResourceManager.GetString("ResponsibleId", resourceCulture);
            }
        }
        
        public static string ReturnToPlanList {
            get {
                return ResourceManager.GetString("ReturnToPlanList", resourceCulture);
            }
        }
        
        public static string RevokeTask {
            get {
                return ResourceManager.GetString("RevokeTask", resourceCulture);
            }
        }
        
        public static string RevokeTaskToPlanning {
            get {
                return ResourceManager.GetString("RevokeTaskToPlanning", resourceCulture);
            }
        }
        
        public static string RoleNameCannotBeEmpty {
            get {
                return ResourceManager.GetString("RoleNameCannotBeEmpty", resourceCulture);
            }
        }
        
        public static string RoleNameMustBeUnique {
            get {
                return ResourceManager.GetString("RoleNameMustBeUnique", resourceCulture);
            }
        }
        
        public static string RoleNameTooLong {
            get {
                return ResourceManager.GetString("RoleNameTooLong", resourceCulture);
            }
        }
        
        public static string Roles {
            get {
                return ResourceManager.GetString("Roles", resourceCulture);
            }
        }
        
        public static string RpcServerUnavailable {
            get {
                return ResourceManager.GetString("RpcServerUnavailable", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string Save {
            get {
                return ResourceManager.GetString("Save", resourceCulture);
            }
        }
        
        public static string SaveSettingsException {
            get {
                return ResourceManager.GetString("SaveSettingsException", resourceCulture);
            }
        }
        
        public static string SaveSettingsMessage {
            get {
                return ResourceManager.GetString("SaveSettingsMessage", resourceCulture);
            }
        }
        
        public static string Scale {
            get {
                return ResourceManager.GetString("Scale", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SelectExportFile {
            get {
                return ResourceManager.GetString("SelectExportFile", resourceCulture);
            }
        }
        
        public static string SelectLoodsmanConvertionReport {
            get {
                return ResourceManager.GetString("SelectLoodsmanConvertionReport", resourceCulture);
            }
        }
        
        public static string SelectNewPlanName {
            get {
                return ResourceManager.GetString("SelectNewPlanName", resourceCulture);
            }
        }
        
        public static string SelectNewPlanNameNetwork {
            get {
                return ResourceManager.GetString("SelectNewPlanNameNetwork", resourceCulture);
            }
        }
        
        public static string SelectNewTemplateName {
            get {
                return ResourceManager.GetString("SelectNewTemplateName", resourceCulture);
            }
        }
        
        public static string SelectPlanHeader {
            get {
                return ResourceManager.GetString("SelectPlanHeader", resourceCulture);
            }
        }
        
        public static string SelectPlanHeaderNetwork {
            get {
                return ResourceManager.GetString("SelectPlanHeaderNetwork", resourceCulture);
            }
        }
        
        public static string SelectPlanName {
            get {
                return ResourceManager.GetString("SelectPlanName", resourceCulture);
            }
        }
        
        public static string SelectPlanNameNetwork {
            get {
                return ResourceManager.GetString("SelectPlanNameNetwork", resourceCulture);
            }
        }
        
        public static string SelectTask {
            get {
                return ResourceManager.GetString("SelectTask", resourceCulture);
            }
        }
        
        public static string SelectTaskWork {
            get {
                return ResourceManager.GetString("SelectTaskWork", resourceCulture);
            }
        }
        
        public static string SelectTemplateHeader {
            get {
                return ResourceManager.GetString("SelectTemplateHeader", resourceCulture);
            }
        }
        
        public static string SelectWork {
            get {
                return ResourceManager.GetString("SelectWork", resourceCulture);
            }
        }
        
        public static string SendDocToPrintFailed {
            get {
                return ResourceManager.GetString("SendDocToPrintFailed", resourceCulture);
            }
        }
        
        public static string SendTimeHeader {
            get {
                return ResourceManager.GetString("SendTimeHeader", resourceCulture);
            }
        }
        
        public static string SettingsAreNotRequired {
            get {
                return ResourceManager.GetString("SettingsAreNotRequired", resourceCulture);
            }
        }
        
        public static string Show {
            get {
                return ResourceManager.GetString("Show", resourceCulture);
            }
        }
        
        public static string Stage {
            get {
                return ResourceManager.GetString("Stage", resourceCulture);
            }
        }
        
        public static string StartDateHeader {
            get {
                return ResourceManager.GetString("StartDateHeader", resourceCulture);
            }
        }
        
        public static string StartHeader {
            get {
                return ResourceManager.GetString("StartHeader", resourceCulture);
            }
        }
        
        public static string StartHeader1 {
            get {
                return ResourceManager.GetString("StartHeader1", resourceCulture);
            }
        }
        
        public static string StartToFinish {
            get {
                return ResourceManager.GetString("StartToFinish", resourceCulture);
            }
        }
        
        public static string StartToStart {
            get {
                return ResourceManager.GetString("StartToStart", resourceCulture);
            }
        }
        
        public static string StateHeader {
            get {
                return ResourceManager.GetString("StateHeader", resourceCulture);
            }
        }
        
        public static string StatusNotDefined {
            get {
                return ResourceManager.GetString("StatusNotDefined", resourceCulture);
            }
        }
        
        public static string StringType {
            get {
                return ResourceManager.GetString("StringType", resourceCulture);
            }
        }
        
        public static string Subwork {
            get {
                return ResourceManager.GetString("Subwork", resourceCulture);
            }
        }
        
        public static string Subworks {
            get {
                return ResourceManager.GetString("Subworks", resourceCulture);
            }
        }
        
        public static string Sum {
            get {
                return ResourceManager.GetString("Sum", resourceCulture);
            }
        }
        
        public static string SummaryTaskName {
            get {
                return ResourceManager.GetString("SummaryTaskName", resourceCulture);
            }
        }
        
        public static string SummaryWork {
            get {
                return ResourceManager.GetString("SummaryWork", resourceCulture);
            }
        }
        
        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        public static string SwitchToStage {
            get {
                return ResourceManager.GetString("SwitchToStage", resourceCulture);
            }
        }
        
        public static string SwitchToTask {
            get {
                return ResourceManager.GetString("SwitchToTask", resourceCulture);
            }
        }
        
        public static string SYRELIN {
            get {
                return ResourceManager.GetString("SYRELIN", resourceCulture);
            }
        }
        
        public static string SyrelinConfigurator {
            get {
                return ResourceManager.GetString("SyrelinConfigurator", resourceCulture);
            }
        }
        
        public static string SyrelinObjectManager {
            get {
                return ResourceManager.GetString("SyrelinObjectManager", resourceCulture);
            }
        }
        
        public static string SYRELINTaskJournal {
            get {
                return ResourceManager.GetString("SYRELINTaskJournal", resourceCulture);
            }
        }
        
        public static string TakeTaskToExecute {
            get {
                return ResourceManager.GetString("TakeTaskToExecute", resourceCulture);
            }
        }
        
        public static string TakeToExecute {
            get {
                return ResourceManager.GetString("TakeToExecute", resourceCulture);
            }
        }
        
        public static string TakeToPlanningToExecute {
            get {
                return ResourceManager.GetString("TakeToPlanningToExecute", resourceCulture);
            }
        }
        
        public static string TaskJournal {
            get {
                return ResourceManager.GetString("TaskJournal", resourceCulture);
            }
        }
        
        public static string TaskWasFinished {
            get {
                return ResourceManager.GetString("TaskWasFinished", resourceCulture);
            }
        }
        
        public static string Template {
            get {
                return ResourceManager.GetString("Template", resourceCulture);
            }
        }
        
        public static string TemplateAlreadyExist {
            get {
                return ResourceManager.GetString("TemplateAlreadyExist", resourceCulture);
            }
        }
        
        public static string TemplateCorrectionHeader {
            get {
                return ResourceManager.GetString("TemplateCorrectionHeader", resourceCulture);
            }
        }
        
        public static string TemplateHeader {
            get {
                return ResourceManager.GetString("TemplateHeader", resourceCulture);
            }
        }
        
        public static string TemplateLowerCase1 {
            get {
                return ResourceManager.GetString("TemplateLowerCase1", resourceCulture);
            }
        }
        
        public static string TemplateProperties {
            get {
                return ResourceManager.GetString("TemplateProperties", resourceCulture);
            }
        }
        
        public static string Templates {
            get {
                return ResourceManager.GetString("Templates", resourceCulture);
            }
        }
        
        public static string ThemeHeader {
            get {
                return ResourceManager.GetString("ThemeHeader", resourceCulture);
            }
        }
        
        public static string ThisMonth {
            get {
                return ResourceManager.GetString("ThisMonth", resourceCulture);
            }
        }
        
        public static string ThisWeek {
            get {
                return ResourceManager.GetString("ThisWeek", resourceCulture);
            }
        }
        
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        public static string Timesheet {
            get {
                return ResourceManager.GetString("Timesheet", resourceCulture);
            }
        }
        
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }
        
        public static string Tomorrow {
            get {
                return ResourceManager.GetString("Tomorrow", resourceCulture);
            }
        }
        
        public static string TooManyConnectionsLicenseError {
            get {
                return ResourceManager.GetString("TooManyConnectionsLicenseError", resourceCulture);
            }
        }
        
        public static string Total {
            get {
                return ResourceManager.GetString("Total", resourceCulture);
            }
        }
        
        public static string TotalCost {
            get {
                return ResourceManager.GetString("TotalCost", resourceCulture);
            }
        }
        
        public static string TryIssueTaskWithoutResource {
            get {
                return ResourceManager.GetString("TryIssueTaskWithoutResource", resourceCulture);
            }
        }
        
        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        public static string UnableStopTask {
            get {
                return ResourceManager.GetString("UnableStopTask", resourceCulture);
            }
        }
        
        public static string UnassignRoleForGroupConfirm {
            get {
                return ResourceManager.GetString("UnassignRoleForGroupConfirm", resourceCulture);
            }
        }
        
        public static string UnassignRolesForGroupConfirm {
            get {
                return ResourceManager.GetString("UnassignRolesForGroupConfirm", resourceCulture);
            }
        }
        
        public static string Underused1 {
            get {
                return ResourceManager.GetString("Underused1", resourceCulture);
            }
        }
        
        public static string Undone {
            get {
                return ResourceManager.GetString("Undone", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string UpdateDbConfirm {
            get {
                return ResourceManager.GetString("UpdateDbConfirm", resourceCulture);
            }
        }
        
        public static string UpdateDbInitialMessage {
            get {
                return ResourceManager.GetString("UpdateDbInitialMessage", resourceCulture);
            }
        }
        
        public static string UpdateDbMessage {
            get {
                return ResourceManager.GetString("UpdateDbMessage", resourceCulture);
            }
        }
        
        public static string UpdatingDb {
            get {
                return ResourceManager.GetString("UpdatingDb", resourceCulture);
            }
        }
        
        public static string Users {
            get {
                return ResourceManager.GetString("Users", resourceCulture);
            }
        }
        
        public static string ValueMustBeSet {
            get {
                return ResourceManager.GetString("ValueMustBeSet", resourceCulture);
            }
        }
        
        public static string Warning {
            get {
                return ResourceManager.GetString("Warning", resourceCulture);
            }
        }
        
        public static string WBS {
            get {
                return ResourceManager.GetString("WBS", resourceCulture);
            }
        }
        
        public static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
        
        public static string Week {
            get {
                return ResourceManager.GetString("Week", resourceCulture);
            }
        }
        
        public static string WeeksFormat {
            get {
                return ResourceManager.GetString("WeeksFormat", resourceCulture);
            }
        }
        
        public static string WithoutName {
            get {
                return ResourceManager.GetString("WithoutName", resourceCulture);
            }
        }
        
        public static string WithoutPlan {
            get {
                return ResourceManager.GetString("WithoutPlan", resourceCulture);
            }
        }
        
        public static string WithoutProject {
            get {
                return ResourceManager.GetString("WithoutProject", resourceCulture);
            }
        }
        
        public static string WithoutProjectStructure {
            get {
                return ResourceManager.GetString("WithoutProjectStructure", resourceCulture);
            }
        }
        
        public static string WorkDescription {
            get {
                return ResourceManager.GetString("WorkDescription", resourceCulture);
            }
        }
        
        public static string WorkFromDictionary {
            get {
                return ResourceManager.GetString("WorkFromDictionary", resourceCulture);
            }
        }
        
        public static string WorkHeader {
            get {
                return ResourceManager.GetString("WorkHeader", resourceCulture);
            }
        }
        
        public static string WorkId {
            get {
                return ResourceManager.GetString("WorkId", resourceCulture);
            }
        }
        
        public static string WorkIsNotSet {
            get {
                return ResourceManager.GetString("WorkIsNotSet", resourceCulture);
            }
        }
        
        public static string WorkList {
            get {
                return ResourceManager.GetString("WorkList", resourceCulture);
            }
        }
        
        public static string WorkPrecededOtherWork {
            get {
                return ResourceManager.GetString("WorkPrecededOtherWork", resourceCulture);
            }
        }
        
        public static string WorksForAllPlansHeader {
            get {
                return ResourceManager.GetString("WorksForAllPlansHeader", resourceCulture);
            }
        }
    }
}
