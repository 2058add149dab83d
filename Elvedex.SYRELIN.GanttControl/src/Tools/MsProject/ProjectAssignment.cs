/*
 * Wraps one assignment XML element and exposes its task UID, resource UID, allocation, work
 * amounts and dates as typed properties that read from and write into that element. Every setter
 * follows the same pattern: it skips when the value matches and the child element already exists,
 * and otherwise writes the element and raises a change notification. The owning Project is kept so
 * the string conversion can look up the resource name, and the + operator chains those strings
 * into a comma-separated list.
 */
using  System;
using  System.Xml;
using  System.Xml.Linq;

namespace  Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public class  ProjectAssignment : XElementWrapper
    {
        public  ProjectAssignment(Project project, XElement element, XNamespace ns, XDocument doc) : base(element, ns, doc)
        {
            Project = project;
        }

        public Project  Project { get; }


        public int  TaskUID
        {
            // A missing TaskUID node reads as -1, so -1 doubles as the no-task value.
            get { return GetIntDescendantValue("TaskUID", -1); }
            set 
            {
                // The existence check matters when the node is absent. Setting -1 then still
                // writes the element, because the getter already reports -1 and the value test
                // alone would skip the write.
                if (TaskUID == value && XElement.Element(Namespace + "TaskUID") != null)
                {
                    return;
                }

                XElement.SetElementValue(Namespace + "TaskUID", value);
                OnPropertyChanged("TaskUID");
            }
        }


        public int  ResourceUID
        {
            get { return GetIntDescendantValue("ResourceUID", -1); }
            set
            {
                if (ResourceUID == value && XElement.Element(Namespace + "ResourceUID") != null)
                {
                    return;
                }

                XElement.SetElementValue(Namespace + "ResourceUID", value);
                OnPropertyChanged("ResourceUID");
            }
        }

        public int  AllocationUnits
        {
            // Units is stored as a fraction and exposed as a whole percent: 0.5 becomes 50, and a
            // missing node counts as 1.0, giving 100. Round takes the nearest percent, so 0.333 gives 33.
            get { return (int)Math.Round(GetDoubleDescendantValue("Units", 1.0) * 100); }
            set 
            {
                // The percent is turned back into a fraction for storage, so 50 is written as 0.5
                // and 150 as 1.5.
                var unitsValue = value / 100.0;
                if (AllocationUnits == value && XElement.Element(Namespace + "Units") != null)
                {
                    return;
                }

                XElement.SetElementValue(Namespace + "Units", unitsValue);
                OnPropertyChanged("AllocationUnits");
            }
        }
       

        public TimeSpan  RemainingWork
        {
            get { return GetTimeSpanDescendantValue("RemainingWork"); }
            set
            {
                if (RemainingWork == value && XElement.Element(Namespace + "RemainingWork") != null)
                {
                    return;
                }

                // The TimeSpan is converted with Utils.ToString before storage, not with
                // TimeSpan's default text form.
                var strValue = Utils.ToString(value);
                XElement.SetElementValue(Namespace + "RemainingWork", strValue);
                OnPropertyChanged("RemainingWork");
            }
        }

        public TimeSpan  ActualWork
        {
            get { return GetTimeSpanDescendantValue("ActualWork"); }
            set
            {
                if (ActualWork == value && XElement.Element(Namespace + "ActualWork") != null)
                {
                    return;
                }

                var strValue = Utils.ToString(value);
                XElement.SetElementValue(Namespace + "ActualWork", strValue);
                OnPropertyChanged("ActualWork");
            }
        }
        
        public TimeSpan  Work
        {
            get { return GetTimeSpanDescendantValue("Work"); }
            set
            {
                if (Work == value && XElement.Element(Namespace + "Work") != null)
                {
                    return;
                }

                var strValue = Utils.ToString(value);
                XElement.SetElementValue(Namespace + "Work", strValue);
                OnPropertyChanged("Work");
            }
        }

        public DateTime  Start
        {
            get { return GetDateDescendantValue("Start"); }
            set
            {
                if (Start == value && XElement.Element(Namespace + "Start") != null)
                {
                    return;
                }

                // The Unspecified mode writes no time zone suffix, so the stored text does not
                // shift with the machine's zone.
                var strValue = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                XElement.SetElementValue(Namespace + "Start", strValue);
                OnPropertyChanged("Start");
            }
        }

        public DateTime  Stop
        {
            get { return GetDateDescendantValue("Stop"); }
            set
            {
                if (Stop == value && XElement.Element(Namespace + "Stop") != null)
                {
                    return;
                }

                var strValue = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                XElement.SetElementValue(Namespace + "Stop", strValue);
                OnPropertyChanged("Stop");
            }
        }

        public DateTime  Finish
        {
            get { return GetDateDescendantValue("Finish"); }
            set
            {
                if (Finish == value && XElement.Element(Namespace + "Finish") != null)
                {
                    return;
                }

                var strValue = XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                XElement.SetElementValue(Namespace + "Finish", strValue);
                OnPropertyChanged("Finish");
            }
        }

        public DateTime  Resume
        {
            // Unlike the other dates, Resume passes DateTime.MinValue as the default for a missing
            // node.
            get { return GetDateDescendantValue("Resume", DateTime.MinValue); }
            set
            {
                if (Resume == value && XElement.Element(Namespace + "Resume") != null)
                {
                    return;
                }

                // DateTime.MinValue is stored as empty element text rather than as a date, so
                // clearing Resume keeps the node but leaves it blank.
                var strValue = value == DateTime.MinValue ? string.Empty : XmlConvert.ToString(value, XmlDateTimeSerializationMode.Unspecified);
                XElement.SetElementValue(Namespace + "Resume", strValue);
                OnPropertyChanged("Resume");
            }
        }

        public static implicit operator  string(ProjectAssignment assgn)
        {
            // Builds the resource name followed by the allocation text. At 100 percent the
            // allocation text is empty, and TrimEnd removes the trailing space, leaving just the
            // name.
            return (string.Empty + assgn.Project.ResourceList.GetResourceByID(assgn.ResourceUID).ResourceName + " " + AllocationUnitText(assgn)).TrimEnd();
        }

        public static string  operator +(string source, ProjectAssignment assgn)
        {
            // A comma is added only when the left side already has text, so starting from an empty
            // string and adding A then B gives "A,B" with no leading comma.
            var ret = source;
            if (!string.IsNullOrEmpty(ret))
            {
                ret += ",";
            }

            ret += (string)assgn;
            return ret;
        }

        private static string AllocationUnitText(ProjectAssignment assgn)
        {
            // Only allocations other than 100 get a label. For example, 50 becomes 0.5 and is
            // shown with the P format inside brackets, such as [50.00 %], depending on culture.
            var ret = assgn.AllocationUnits != 100 ? string.Format("[{0:P}]", assgn.AllocationUnits / 100.0) : string.Empty;
            return ret;
        }

        public override string ToString()
        {
            return string.Format("TaskID: {0}, ResourceUID: {1}", TaskUID, ResourceUID);
        }
    }
}
