/*
 * Holds the attribute name strings for each kind of stored object in one place, with one nested
 * static class per kind, so code refers to a named constant instead of repeating a literal. Many
 * kinds reuse the same text, such as "Name", "Type", "PlanId" and "Xml", so only the enclosing
 * class shows which object kind a constant belongs to. Task also maps task states to their stored
 * text. Several classes keep an obsolete Xml name beside a separate XmlFile name.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.Stores
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Имена Аттрибутов Обьектов Aso PLAN
    /// </summary>
    public static class AttrNames
    {
        /// <summary>
        /// Аттрибуты задачи
        /// </summary>
        public static class Task
        {
            /// <summary>
            /// The Native* names are camelCase, while the names from ReportType on are PascalCase.
            /// Each constant's value is the literal text itself, so changing its case produces a
            /// different string.
            /// </summary>
            public const string NativeTitle = "title";
            public const string NativeInitiator = "initiator";
            public const string NativeExecutor = "executor";
            public const string NativeDeadlineDate = "deadlineDate";
            public const string NativeAuditors = "auditors";
            public const string NativeDescription = "description";
            public const string NativeDateOfAssignment = "dateOfAssignment";
            public const string NativeDateOfCompletion = "dateOfCompletion";
            public const string NativeState = "state";
            public const string NativeActualFor = "actualFor";
            public const string NativeResponsible = "responsible";
            public const string ReportType = "ReportType";
            public const string PlannedEffort = "PlannedEffort";
            public const string RealEffort = "RealEffort";
            public const string Percent = "Percent";
            public const string IsAttached = "IsAttached";
            public const string PlanId = "PlanId";
            public const string WorkId = "WorkId";
            public const string ConvertedTaskId = "ConvertedTaskId";
            /// <summary>
            /// Maps each AsconApi.TaskState to its text, which does not always match the enum
            /// member's name: Completed maps to "done", while InProgress maps to "inProgress". With
            /// only these six keys, the indexer throws KeyNotFoundException for any other TaskState
            /// value. Turning text back into a state requires searching the values, because the
            /// dictionary is keyed by state.
            /// </summary>
            public static readonly Dictionary<AsconApi.TaskState, string> TaskStates = new Dictionary<AsconApi.TaskState, string>()
            {
                { AsconApi.TaskState.None, "none" },
                { AsconApi.TaskState.Assigned, "assigned" },
                { AsconApi.TaskState.InProgress, "inProgress" },
                { AsconApi.TaskState.Revoked, "revoked" },
                { AsconApi.TaskState.OnValidation, "onValidation" },
                { AsconApi.TaskState.Completed, "done" }
            };
        }
        /// <summary>
        /// Аттрибуты пользовательских Ключевых показателей эффективности.
        /// </summary>
        public static class CustomField
        {
            /// <summary>
            /// These names have the same text as constants in other classes, such as Task.PlanId,
            /// so pick the constant by the object kind being read, not by its value.
            /// </summary>
            public const string Type = "Type"; //Snapshot                
            public const string PlanId = "PlanId";
            public const string FieldId = "FieldId";
            public const string Value = "Value";
        }
        /// <summary>
        /// Аттрибуты пользовательских Ключевых показателей эффективности.
        /// </summary>
        public static class CustomFieldsDescription
        {
            /// <summary>
            /// GuidId is unique to this class, but Type and Name repeat CustomField.Type and the
            /// Name constants elsewhere.
            /// </summary>
            public const string GuidId = "GuidId";
            public const string Type = "Type";
            public const string Name = "Name";
        }
        /// <summary>
        /// Аттрибуты Объекта приложения в котором собираютс события
        /// </summary>
        public static class EventLogRecord
        {
            /// <summary>
            /// Тип события
            /// </summary>
            public const string EventType = "EventType";
            /// <summary>
            /// Идентификатор объекта-источника
            /// </summary>
            public const string ResourceId = "ResourceId";
            /// <summary>
            /// Время создания записи
            /// </summary>
            public const string CreationDate = "CreationDate";            
            /// <summary>
            /// Сериализованный Json-объект.Содержит подробности события.
            /// </summary>
            public const string SerializedEvent = "SerializedEvent";
        }
        /// <summary>
        /// Глобальные аттрибуты
        /// </summary>
        public static class GlobalAttributes
        {
            public const string LastModifiedDate = "LastModifiedDate"; //Snapshot
        }
        /// <summary>
        /// Описатель коллекции GlobalResourcePool
        /// </summary>
        public static class GlobalResourcePool
        {
            /// <summary>
            /// Any reference to Xml raises obsolete warning CS0618 with the message shown. XmlFile
            /// is a different string, so switching to it reads a different attribute, not a renamed
            /// one.
            /// </summary>
            [Obsolete("Get from file by XmlFile")]
            public const string Xml = "Xml"; //XmlFile
                        public const string XmlFile = "XmlFile";
        }

        /// <summary>
        /// Journal record names. TaskId and PlanId share their text with keys in Task and other
        /// classes, and the class has no summary of its own.
        /// </summary>
        public static class JournalRecord
        {
            public const string RecordDate = "RecordDate"; //Snapshot
            public const string AddingDate = "AddingDate"; //Snapshot
            public const string RealEffortHours = "RealEffortHours"; //Snapshot
            public const string ComplitePercent = "ComplitePercent"; //Snapshot
            public const string Description = "Description"; //Snapshot
            public const string RecordCreatorId = "RecordCreatorId"; //Snapshot
            public const string TaskId = "TaskId"; //Snapshot
            public const string PlanId = "PlanId"; //Snapshot
        }
        /// <summary>
        /// Описывает дизайн панели/холста
        /// </summary>
        public static class Layout
        {
            /// <summary>
            /// Unlike GlobalResourcePool, Plan, Schedule and WorkDictionary, this Xml is not marked
            /// obsolete, and there is no XmlFile name beside it.
            /// </summary>
            public const string Type = "Type";
            public const string Name = "Name"; //Snapshot
            public const string CreationTime = "CreationTime";
            public const string ModificationTime = "ModificationTime";
            public const string Xml = "Xml";
        }
        /// <summary>
        /// Описывает сущность папки, в которой храниться план
        /// </summary>
        public static class PlanFolder
        {
            public const string Name = "Name"; //Snapshot
            /// <summary>
            /// Values holds five fixed lowercase values rather than attribute names; Name is
            /// PlanFolder's only attribute name.
            /// </summary>
            public static class Values
            {
                public const string Actual = "actual";
                public const string Archived = "archived";
                public const string Finished = "finished";
                public const string Deleted = "deleted";
                public const string Templates = "templates";
            }
        }

        /// <summary>
        /// Описывает план
        /// </summary>
        public static class Plan
        {
            /// <summary>
            /// Plan has the most names of any class. Plan.IsDeleted is a stored attribute name and
            /// is separate from the IsDeleted properties that PilotDataObject copies from the SDK
            /// object.
            /// </summary>
            public const string Name = "Name"; //Snapshot
             public const string State = "State"; //Snapshot
            public const string PreviousState = "PreviousState"; //Snapshot
            public const string BaseStartTime = "BaseStartTime"; //Snapshot
            public const string BaseEndTime = "BaseEndTime"; //Snapshot
            public const string InitiatorId = "InitiatorId"; //Snapshot
            public const string ResponsibleId = "ResponsibleId"; //Snapshot
            public const string IsApproved = "IsApproved"; //Snapshot
            public const string IsDictionaryAdding = "IsDictionaryAdding"; //Snapshot
            public const string IsDeleted = "IsDeleted"; //Snapshot
            public const string PlannedCost = "PlannedCost"; //Snapshot
            public const string ProjectId = "ProjectId";
            public const string TasksDuration = "TasksDuration"; //Snapshot
            public const string TasksStartTime = "TasksStartTime"; //Snapshot
            public const string TasksEndTime = "TasksEndTime"; //Snapshot
            /// <summary>
            /// As in GlobalResourcePool, this Xml is obsolete and its warning points to XmlFile, a
            /// separate key listed further down.
            /// </summary>
            [Obsolete("Get from file by XmlFile")]            
            public const string Xml = "Xml";
            public const string ActiveUsers = "ActiveUsers"; //Snapshot
            public const string OuterTasks = "OuterTasks"; //Snapshot
            public const string BaseEffort = "BaseEffort"; //Snapshot
            public const string Priority = "Priority";                        
            public const string XmlFile = "XmlFile";
            public const string ModifyTime = "ModifyTime";
        }        
        /// <summary>
        /// Описывает проект к которому может быть привязана задача и план
        /// </summary>
        public static class Project
        {
            public const string Name = "Name"; //Snapshot
            public const string Code = "Code";
        }
    
        /// <summary>
        /// Описывает роль
        /// </summary>
        public static class Role
        {
            /// <summary>
            /// Name again has the same text as Layout.Name, Plan.Name, Project.Name and others.
            /// </summary>
            public const string Name = "Name"; //Snapshot
            public const string Type = "Type";
            public const string SortOrder = "SortOrder";
            public const string Permissions = "Permissions";
            public const string Resources = "Resources";
        }
        /// <summary>
        /// Описывает версию данных, в которых содержатся коллекции значений служебных атрибутов.
        /// </summary>
        public static class SyrelinDataVersion
        {
            /// <summary>
            /// This Xml is not obsolete and has no XmlFile counterpart.
            /// </summary>
            public const string Xml = "Xml";
        }

       
        /// <summary>
        /// Описатель графика
        /// </summary>
        public static class Schedule
        {
            /// <summary>
            /// This is the same obsolete Xml and XmlFile pair as in GlobalResourcePool and Plan.
            /// </summary>
            [Obsolete("Get from file by XmlFile")]
            public const string Xml = "Xml";

            public const string XmlFile = "XmlFile";
        }
        /// <summary>
        /// Описатель справочника работ
        /// </summary>
        public static class WorkDictionary
        {
            /// <summary>
            /// As with Schedule, using Xml gives warning CS0618, while XmlFile names a separate
            /// attribute.
            /// </summary>
            [Obsolete("Get from file by XmlFile")]
            public const string Xml = "Xml";

            public const string XmlFile = "XmlFile";
        }

    }
}
