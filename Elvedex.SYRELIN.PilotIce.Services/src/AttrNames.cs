/*
 * Holds the attribute keys used to read and write attributes of the stored object types, plus the
 * Name values for plan folders, grouped by object type in nested static classes. The strings are
 * the stored keys, so changing one makes code read or write a different attribute.
 */
namespace Elvedex.SYRELIN.PilotIce.Services
{
 // ReSharper disable InconsistentNaming
    internal static class AttrNames
    {
        #region PlanFolder

        /// <summary>
        /// Name is the key that identifies a plan folder. Values lists the names FolderObjectsProc
        /// looks for, though that class compares against its own string literals rather than these
        /// constants.
        /// </summary>
        public static class PlanFolder
        {
            public const string Name = "Name";

            public static class Values
            {
                public const string Actual = "actual";

                public const string Archived = "archived";

                public const string Finished = "finished";

                public const string Deleted = "deleted";
                
                public const string Templates = "templates";
            }
        }

        #endregion
        
        #region Project

        public static class Project
        {
            public const string Name = "Name";

            public const string Code = "Code";
        }

        #endregion

        #region Schedule

        /// <summary>
        /// Schedule, work dictionary and global settings objects all use the same key Xml; only the
        /// object type tells them apart.
        /// </summary>
        public static class Schedule
        {
            public const string Xml = "Xml";
        }

        #endregion

        #region Task
        public static class Task
        {
            public const string Journal = "Journal";  
            public const string ReportType = "ReportType";
            public const string PlannedEffort = "PlannedEffort";
            public const string RealEffort = "RealEffort";
            public const string Percent = "Percent";
            public const string IsAttached = "IsAttached";
           
        }
        #endregion

        #region WorkDictionary

        public static class WorkDictionary
        {
            public const string Xml = "Xml";
        }

        #endregion

        #region GlobalSettings

        public static class GlobalSettings
        {
            public const string Xml = "Xml";
        }

        #endregion
        
        #region Plan

        /// <summary>
        /// The constant's string value, not its identifier, is what gets stored, so renaming an
        /// identifier is harmless but editing a string changes which attribute is used.
        /// </summary>
        public static class Plan
        {
            public const string Name = "Name";

            public const string State = "State";

            public const string PreviousState = "PreviousState";

        

            public const string BaseStartTime = "BaseStartTime";

            public const string BaseEndTime = "BaseEndTime";

            public const string InitialorId = "InitiatorId";

            public const string ResponsibleId = "ResponsibleId";

            public const string IsApproved = "IsApproved";

            public const string IsDictionaryAdding = "IsDictionaryAdding";

            public const string IsDeleted = "IsDeleted";

            public const string PaidCost = "PaidCost";

            public const string PlannedCost = "PlannedCost";

            public const string ProjectId = "ProjectId";

            public const string TasksDuration = "TasksDuration";
       
            public const string TasksStartTime = "TasksStartTime";
       
            public const string TasksEndTime = "TasksEndTime";

            public const string Xml = "Xml";

            public const string ActiveUsers = "ActiveUsers";

            public const string OuterTasks = "OuterTasks";

            public const string ModifyTime = "ModifyTime";
        }

        #endregion
    }
    // ReSharper restore InconsistentNaming
}
