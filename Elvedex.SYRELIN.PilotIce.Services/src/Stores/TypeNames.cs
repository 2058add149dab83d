/*
 * String identifiers for Pilot types, of the kind that IAsconApiFacade.GetType(string) accepts.
 * Each is a public const, so its literal is compiled into every assembly that uses it. After a
 * value changes, those assemblies must be rebuilt, or they keep looking up the old name.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.Stores
{
	public static class TypeNames
	{
		public const string Plan = "SYRELIN_Plan";
		public const string PlanFolder = "SYRELIN_Plan_Folder";
		public const string Schedule = "SYRELIN_Schedule";
		public const string WorkDictionary = "SYRELIN_Work_Dictionary";
		public const string Role = "SYRELIN_Role";
		public const string RoleContainer = "SYRELIN_Role_Container";
		public const string GlobalResourcePool = "SYRELIN_Global_Resource_Pool";
		public const string SyrelinDataVersion = "SYRELIN_Data_Version";
		public const string LayoutContainer = "SYRELIN_Layout_Container";
		public const string Layout = "SYRELIN_Layout";
		public const string CustomFieldContainer = "SYRELIN_Custom_Field_Container";
		public const string CustomField = "SYRELIN_Custom_Field";
		/// <summary>
		/// Container and item names come in pairs that differ by a _Container suffix, as with
		/// CustomFieldDescriptionContainer and CustomFieldDescription.
		/// </summary>
		public const string CustomFieldDescriptionContainer = "SYRELIN_Custom_Field_Description_Container";
		public const string CustomFieldDescription = "SYRELIN_Custom_Field_Description";
        /// <summary>
        /// Project and Task do not follow the SYRELIN_ prefix used by the other names, and they must be
        /// kept exactly as written.
        /// </summary>
        public const string Project = "Project";
		public const string JournalRecordContainer = "SYRELIN_Journal_Record_Container"; //CONTAINER
		public const string JournalRecord = "SYRELIN_Journal_Record"; //OBJECT
		public const string EventLogContainer = "SYRELIN_Event_Log_Container";
		public const string EventLogRecord = "SYRELIN_Event_Log_Record";
        public const string Root = "SYRELIN_Root";
		public const string Task = "task_simple";//OBJECT
    }
}
