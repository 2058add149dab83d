/*
 * Reads and writes task fields stored as child elements of a wrapped XElement, taking each child's
 * local name from an XElementSubElementNames instance so that elements with differently named
 * children can be handled the same way. Getters delegate parsing to the base-class helpers (int,
 * double, date, TimeSpan and string readers). Every setter writes through SetElementValue in the
 * wrapper's namespace, raises OnPropertyChanged and sets IsDirty. A setter skips its write only
 * when the value is unchanged and the child element already exists, so assigning a default value
 * still creates a missing element. Setting Effort also sets Duration, so the two stay equal after
 * an Effort assignment.
 */
using System;
using System.Xml.Linq;
using System.Xml;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    /// <summary>
    /// A class that wraps an xml element that holds task data.
    /// The class mimics some of the properties in the
    /// ProjectTask class in MsProject code.
    /// </summary>
    public class XElementTask : XElementWrapper
    {
        public XElementTask(XElement element, XElementSubElementNames names, XNamespace ns, XDocument doc)
            : base(element, ns, doc)
        {
            // Must be assigned before any property is read, because every getter and setter builds
            // its element name from these names.
            SubElemNames = names;
            // Starts clean after base construction, so only later property assignments mark the
            // task as modified.
            IsDirty = false;
        }

        /// <summary>
        /// Fixed after construction; one names object serves the task for its whole lifetime.
        /// </summary>
        public XElementSubElementNames SubElemNames
        {
            get;
            private set;
        }

        /// <summary>
        /// Tells whether the data has been modifed or not.
        /// </summary>
        public bool IsDirty
        {
            // The public setter lets callers clear the flag; the setters in this class only ever
            // set it to true.
            get;
            set;
        }

        /// <summary>
        /// Id of the task 
        /// </summary>
        public int ID
        {
            get {
                return  GetIntDescendantValue(SubElemNames.IDField, 0);
            }
            set {
                // Because the getter returns the default 0 when the ID child is missing, assigning
                // 0 to such an element still falls through and writes an ID element containing 0.
                if (ID == value 
                    && XElement.Element(Namespace + SubElemNames.IDField) != null)
                    return;
                XElement.SetElementValue(Namespace + SubElemNames.IDField, value);
                OnPropertyChanged("ID");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Task name
        /// </summary>
        public string TaskName
        {
            get {
                return GetDescendantValue(SubElemNames.TaskNameField);
            }

            set {
                if (TaskName == value
                    && XElement.Element(Namespace + SubElemNames.TaskNameField) != null)
                    return;
                // XElement.SetElementValue removes the child element when given null, so assigning
                // null deletes the TaskName element instead of storing an empty one.
                XElement.SetElementValue(Namespace + SubElemNames.TaskNameField, value);
                OnPropertyChanged("TaskName");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Indentation level
        /// </summary>
        public virtual int IndentLevel
        {
            get {
                return GetIntDescendantValue(SubElemNames.IndentLevelField, 0);
            }

            set {
                if (IndentLevel == value
                        && XElement.Element(Namespace + SubElemNames.IndentLevelField) != null)
                    return;
                XElement.SetElementValue(Namespace + SubElemNames.IndentLevelField, value);
                OnPropertyChanged("IndentLevel");
                IsDirty = true;
            }
        }

        public virtual ProjectTaskType Type
        {
            get
            {
                // The stored integer is cast directly to ProjectTaskType; a missing element reads
                // as 0 and becomes the enum value with that number.
                return (ProjectTaskType) GetIntDescendantValue(SubElemNames.TypeField, 0);
            }

            set
            {
                if (Type == value
                    && XElement.Element(Namespace + SubElemNames.TypeField) != null)
                    return;
                // Stored as the enum's integer, not its name, so the integer-based getter can read
                // it back.
                XElement.SetElementValue(Namespace + SubElemNames.TypeField, (int)value);
                OnPropertyChanged("Type");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Expected start date of the task
        /// </summary>
        public virtual DateTime StartDate
        {
            get {
                return GetDateDescendantValue(SubElemNames.StartDateField);
            }

            set {
                if (StartDate == value
                    && XElement.Element(Namespace + SubElemNames.StartDateField) != null)
                    return;

                // Unspecified mode writes the date and time with no time-zone offset, e.g.
                // midnight on a date is written as that date followed by T00:00:00.
                string s = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                XElement.SetElementValue(Namespace + SubElemNames.StartDateField, s);
                OnPropertyChanged("StartDate");
                IsDirty = true;
            }
        }

        /// <summary>
        /// A comma-separated list of predecessor indices.
        /// </summary>
        public virtual string PredecessorIndices
        {
            get
            {
                return GetDescendantValue(SubElemNames.PredecessorIndicesField);
            }

            set
            {
                if (PredecessorIndices == value
                    && XElement.Element(Namespace + SubElemNames.PredecessorIndicesField) != null)
                    return;
                XElement.SetElementValue(Namespace + SubElemNames.PredecessorIndicesField, value);
                OnPropertyChanged("PredecessorIndices");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Expected end date of the task
        /// </summary>
        public virtual DateTime EndDate
        {
            get {
                return GetDateDescendantValue(SubElemNames.EndDateField);
            }

            set {
                if (EndDate == value
                    && XElement.Element(Namespace + SubElemNames.EndDateField) != null)
                    return;
                // The DateTime is passed to SetElementValue directly, so LINQ to XML chooses its
                // text form rather than the XmlConvert call used by StartDate.
                XElement.SetElementValue(Namespace + SubElemNames.EndDateField, value);
                OnPropertyChanged("EndDate");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Expected effort for the task
        /// </summary>
        public virtual TimeSpan Effort
        {
            get {
                TimeSpan effort = GetTimeSpanDescendantValue(SubElemNames.EffortField);
                // A stored effort that reads as zero falls back to Duration: with Effort PT0H0M0S
                // and Duration PT8H0M0S this getter returns 8 hours.
                return (effort == TimeSpan.Zero) ? Duration : effort;
            }

            set { 
                // Writes when the Effort element is missing or its stored value differs; unlike
                // the other setters, the Duration assignment below still runs when nothing changed
                // here.
                if (XElement.Element(Namespace + SubElemNames.EffortField) == null
                    || GetTimeSpanDescendantValue(SubElemNames.EffortField) != value)
                {
                    // Utils.ToString gives ISO 8601 text such as PT26H30M0S for 1 day 2 h 30 min;
                    // for a negative TimeSpan it returns an empty string, which leaves an empty
                    // Effort element.
                    string s = Utils.ToString(value);
                    XElement.SetElementValue(Namespace + SubElemNames.EffortField, s);
                    OnPropertyChanged("Effort");
                    IsDirty = true;
                }

                // Set the duration to the same value as the effort
                Duration = value;
            }
        }

        /// <summary>
        /// Get the value in the Effort element which may be zero
        /// </summary>
        protected TimeSpan GetEffortInSource()
        {
            // Returns the raw stored effort without the Duration fallback that the Effort getter
            // applies, letting subclasses tell a real zero effort from a substituted one.
            return GetTimeSpanDescendantValue(SubElemNames.EffortField);
        }

        /// <summary>
        /// Expected duration for the task
        /// </summary>
        public TimeSpan Duration
        {
            get {
                return GetTimeSpanDescendantValue(SubElemNames.DurationField);
            }

            set { 
                if (Duration == value
                    && XElement.Element(Namespace + SubElemNames.DurationField) != null)
                    return;
                // Same ISO 8601 conversion as Effort: 90 minutes becomes PT1H30M0S, and negative
                // values become an empty string.
                string s = Utils.ToString(value);
                XElement.SetElementValue(Namespace + SubElemNames.DurationField, s);
                OnPropertyChanged("Duration");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Preferred start time of the task
        /// </summary>
        public virtual DateTime PreferredStartTime
        {
            get {
                return GetDateDescendantValue(SubElemNames.PreferredStartTimeField);
            }

            set {
                if (PreferredStartTime == value
                    && XElement.Element(Namespace + SubElemNames.PreferredStartTimeField) != null)
                    return;

                // Written with the same unspecified-zone format as StartDate.
                string s = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                XElement.SetElementValue(Namespace + SubElemNames.PreferredStartTimeField, s);
                OnPropertyChanged("PreferredStartTime");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Percentage of task completed
        /// </summary>
        public double ProgressPercent
        {
            get {
                return GetDoubleDescendantValue(SubElemNames.ProgressPercentField, 0.0);
            }               
            
            set {
                // Values within 0.0001 count as equal, so assigning 50.00001 over a stored 50
                // neither rewrites the element nor raises a notification.
                if (Math.Abs(ProgressPercent - value) < 0.0001
                        && XElement.Element(Namespace + SubElemNames.ProgressPercentField) != null)
                    return;
                // The double is stored as its text form; the getter reads it back with 0.0 as its
                // default.
                XElement.SetElementValue(Namespace + SubElemNames.ProgressPercentField, value);
                OnPropertyChanged("ProgressPercent");
                IsDirty = true;
            }
        }

        /// <summary>
        /// String of comma-separated names of resources assigned to the task
        /// </summary>
        public virtual string AssignedResources
        {
            get
            {
                return GetDescendantValue(SubElemNames.AssignedResourcesField);
            }

            set
            {
                if (AssignedResources == value
                        && XElement.Element(Namespace + SubElemNames.AssignedResourcesField) != null)
                    return;
                // Stores the raw comma-separated string; splitting it into resource names, with an
                // optional bracketed units suffix per name, happens elsewhere.
                XElement.SetElementValue(Namespace + SubElemNames.AssignedResourcesField, value);
                OnPropertyChanged("AssignedResources");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Task description
        /// </summary>
        public string Description
        {
            get {
                return GetDescendantValue(SubElemNames.DescriptionField);
            }

             set { 
                 // Same compare-then-write pattern as TaskName; a null value removes the
                 // Description element.
                 if (Description == value
                        && XElement.Element(Namespace + SubElemNames.DescriptionField) != null)
                     return;
                 XElement.SetElementValue(Namespace + SubElemNames.DescriptionField, value);
                 OnPropertyChanged("Description");
                 IsDirty = true;
            }
        }

        /// <summary>
        /// Task sort order
        /// </summary>
        public virtual int SortOrder
        {
            get {
                // Reads 0 when the SortOrder element is absent, so unsorted tasks all share order
                // 0.
                return GetIntDescendantValue(SubElemNames.SortOrderField, 0);
            }

            set { 
                if (SortOrder == value
                        && XElement.Element(Namespace + SubElemNames.SortOrderField) != null)
                    return;
                XElement.SetElementValue(Namespace + SubElemNames.SortOrderField, value);
                OnPropertyChanged("SortOrder");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Get/set the WBS (code) that identifies where the task
        /// is in the task hierarchy (e.g. "1.2.3")
        /// </summary>
        public virtual string WBS
        {
            get {
                return GetDescendantValue(SubElemNames.WBSField);
            }
            
            set {
                // The WBS text is stored exactly as given; nothing here checks that it matches the
                // task's IndentLevel.
                if (WBS == value
                    && XElement.Element(Namespace + SubElemNames.WBSField) != null)
                    return;
                XElement.SetElementValue(Namespace + SubElemNames.WBSField, value);
                OnPropertyChanged("WBS");
                IsDirty = true;
            }
        }
    }

    /// <summary>
    /// A set of element names for task fields. Specify element name
    /// if a wapper element has a different name than the common
    /// MSPD names. The names must be the names of direct child
    /// elements that have numerical data.
    /// </summary>
    public class XElementSubElementNames
    {
        /// <summary>
        /// Each property holds a local name that the task's wrapper namespace is prepended to;
        /// every name the task's properties use must be set before those properties are read or
        /// written.
        /// </summary>
        public string IDField { get; set; }
        public string TaskNameField { get; set; }
        public string IndentLevelField { get; set; }
        public string StartDateField { get; set; }
        public string PredecessorIndicesField { get; set; }
        public string EndDateField { get; set; }
        public string EffortField { get; set; }
        public string DurationField { get; set; }
        public string PreferredStartTimeField { get; set; }
        public string ProgressPercentField { get; set; }
        public string AssignedResourcesField { get; set; }
        public string DescriptionField { get; set; }
        public string SortOrderField { get; set; }
        public string TypeField { get; set; }
        public string WBSField { get; set; }
    }
}
