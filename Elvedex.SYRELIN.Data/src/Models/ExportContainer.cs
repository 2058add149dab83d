/*
 * Root object for plan export and import: plans grouped by state, the work dictionary and the
 * resource calendars, tagged with a data-version attribute.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Models.Shedule;

namespace Elvedex.SYRELIN.Data.Models
{
    public class ExportContainer
    {
        public ExportContainer()
        {
        }

        /// <summary>
        /// All lists stay null until they are filled in; only DataVersion is set here, and it is
        /// written as an attribute on the root.
        /// </summary>
        public ExportContainer(string dataVersion)
        {
            DataVersion = dataVersion;
        }

        [XmlAttribute(AttributeName = "data-version")]
        public string DataVersion { get; set; }

        public List<SerializablePlan> ActualPlans { get; set; }
        public List<SerializablePlan> Templates { get; set; }
        public List<SerializablePlan> FinishedPlans { get; set; }
        public List<SerializablePlan> ArchivedPlans { get; set; }
        public List<SerializablePlan> RemovedPlans { get; set; }

        public WorkDictionary WorkDictionary { get; set; }

        public List<ResourceShedule> Calendars { get; set; }
    }
}
