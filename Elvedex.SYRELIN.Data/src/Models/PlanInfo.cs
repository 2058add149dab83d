/*
 * Holds a plan's settings, written as XML attributes by the serializer and read back from an
 * XElement by hand. Nullable dates and ids live in XmlIgnore'd properties and reach the XML
 * through string proxy properties. RemeberInitialValues stores a snapshot of the saved settings;
 * from then on GetSettingsAttributeForSave returns only the entries whose values differ from that
 * snapshot, and before it, all of them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Elvedex.Common;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models.PlanAttributes;

namespace Elvedex.SYRELIN.Data.Models
{
    public class PlanInfo 
    {
        /// <summary>
        /// Snapshot taken by RemeberInitialValues and null until then; while it is null,
        /// GetSettingsAttributeForSave returns every entry instead of a diff. Besides the saved
        /// settings it also holds PlanState and IsDeleted entries.
        /// </summary>
        [XmlIgnore]
        private List<SyrelinPlanAttributeInfo> _initialAttributeValues;

        [XmlIgnore]
        public List<SyrelinPlanAttributeInfo> InitialAttributeValues
        {
            get { return _initialAttributeValues; }
        }

        [XmlAttribute("saveid")]
        public string Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlIgnore]
        public DateTime? BaseStartTime { get; set; }

        /// <summary>
        /// The serializer cannot write a nullable DateTime as an attribute, so this string proxy
        /// converts through Helper in both directions; et, tasksStart and tasksEnd follow the same
        /// pattern.
        /// </summary>
        [XmlAttribute("st")]
        public string BaseStartTimeString
        {
            get { return Helper.GetDateTime(BaseStartTime); }
            set { BaseStartTime = Helper.SetDateTime(value); }
        }

        [XmlIgnore]
        public DateTime? BaseEndTime { get; set; }

        [XmlAttribute("et")]
        public string BaseEndTimeString
        {
            get { return Helper.GetDateTime(BaseEndTime); }
            set { BaseEndTime = Helper.SetDateTime(value); }
        }

        [XmlIgnore]
        public double BaseDuration { get; set; }

        [XmlAttribute("state")]
        public PlanState State { get; set; }

        [XmlAttribute("prevstate")]
        public PlanState PreviousState { get; set; }

        [XmlIgnore]
        public ResourceId IniciatorId { get; set; }

        [XmlAttribute("aid")]
        public string IniciatorIdString
        {
            // IniciatorId is not nullable, so it is always written; the setter parses it with
            // ResourceId.Deserialize.
            get { return IniciatorId.Serialize(); }
            set { IniciatorId = ResourceId.Deserialize(value); }
        }

        [XmlIgnore]
        public ResourceId? ResponsibleId { get; set; }

        [XmlAttribute("rid")]
        public string ResponsibleIdString
        {
            // A null ResponsibleId serializes to null and the attribute is left out; on read, a
            // null or empty string, or one that deserializes to ResourceId.Empty, becomes null.
            get { return ResponsibleId.Serialize(); }
            set { ResponsibleId = ResourceIdEx.DeserializeOpt(value); }
        }

        [XmlIgnore]
        public string Data { get; set; }

        [XmlAttribute("cost")]
        public double PlannedCost { get; set; }

        [XmlAttribute("effort")]
        public double BaseEffort { get; set; }

        [XmlAttribute("priority")]
        public int Priority { get; set; }

        [XmlIgnore]
        public Id? ProjectId { get; set; }

        [XmlAttribute("id")]
        public string ProjectIdString
        {
            get { return ProjectId?.Serialize(); }
            set
            {
                // A null attribute clears ProjectId; otherwise DeserializeOpt also turns a value
                // equal to Id.Empty into null.
                if (value != null)
                {
                    ProjectId = IdExtensions.DeserializeOpt(value);
                }
                else
                {
                    ProjectId = null;
                }
            }
        }


        [XmlAttribute("taskDuraion")]
        public double TasksDuration { get; set; }

        [XmlIgnore]
        public DateTime? TasksStartTime { get; set; }

        [XmlAttribute("tasksStart")]
        public string TasksStartTimeString
        {
            get { return Helper.GetDateTime(TasksStartTime); }
            set { TasksStartTime = Helper.SetDateTime(value); }
        }

        [XmlIgnore]
        public DateTime? TasksEndTime { get; set; }

        [XmlAttribute("tasksEnd")]
        public string TasksEndTimeString
        {
            get { return Helper.GetDateTime(TasksEndTime); }
            set { TasksEndTime = Helper.SetDateTime(value); }
        }

        [XmlAttribute("ia")]
        public bool IsApproved { get; set; }

        [XmlAttribute("idat")]
        public bool IsDictionaryAdding { get; set; }

        [XmlAttribute("idel")]
        public bool IsDeleted { get; set; }

        [XmlIgnore]
        public bool HasSystemReadWriteAccess { get; set; }
       
        public XElement ToXElement()
        {
            // Serializes this object to XML text with DataSerializer, parses it and strips all
            // namespaces, so its attributes can be found by plain name, as FromPlanXElement looks
            // them up.
            return XmlHelper.RemoveAllNamespaces(XElement.Parse(DataSerializer.SerealizeData(this)));
        }

        public SyrelinPlanAttributeInfo[] GetSettingsAttributeForSave()
        {
            // One entry per saved setting, with ids in serialized string form and null for an
            // absent responsible or project id; State and IsDeleted are not in this list.
            var result =new[]
            {
                new SyrelinPlanAttributeInfo(PlanAttributeType.Name, Name), 
                new SyrelinPlanAttributeInfo(PlanAttributeType.BaseStartTime, BaseStartTime), 
                new SyrelinPlanAttributeInfo(PlanAttributeType.BaseEndTime, BaseEndTime),               
                new SyrelinPlanAttributeInfo(PlanAttributeType.IniciatorId, IniciatorId.Serialize()),
                new SyrelinPlanAttributeInfo(PlanAttributeType.ResponsibleId, this.ResponsibleId.Serialize()),
                new SyrelinPlanAttributeInfo(PlanAttributeType.PlannedCost, PlannedCost),
                new SyrelinPlanAttributeInfo(PlanAttributeType.ProjectId, ProjectId.SerializeOpt()),
                new SyrelinPlanAttributeInfo(PlanAttributeType.IsApproved, IsApproved), 
                new SyrelinPlanAttributeInfo(PlanAttributeType.IsDictionaryAdding, IsDictionaryAdding),
                new SyrelinPlanAttributeInfo(PlanAttributeType.BaseEffort, BaseEffort),
                new SyrelinPlanAttributeInfo(PlanAttributeType.Priority, Priority),
            };
            // No snapshot yet, so the full list is returned.
            if (_initialAttributeValues == null)
                return result;
            var diffAttributes = new List<SyrelinPlanAttributeInfo>();
            // Only types found in both the snapshot and the current list are compared, so the
            // snapshot's PlanState and IsDeleted entries find no match and are skipped. Example:
            // snapshot Name "A", current Name "B", all else equal, gives one entry, Name with "B".
            foreach (var initialAttributeValue in _initialAttributeValues)
            {
                var attr = result.FirstOrDefault(x => x.Type == initialAttributeValue.Type);
                if (attr == null) continue;
                // Values are boxed, so they are compared by value, not by reference.
                if (!Equals(initialAttributeValue.Value, attr.Value))
                    diffAttributes.Add(attr);
            }
            return diffAttributes.ToArray();
        }
        
        public void RemeberInitialValues()
        {
            // Clearing the field first matters: otherwise GetSettingsAttributeForSave would diff
            // against the old snapshot, return only the changed entries, and the new snapshot
            // would lose the unchanged ones.
            _initialAttributeValues = null;
            _initialAttributeValues = GetSettingsAttributeForSave().ToList();
            _initialAttributeValues.Add(new SyrelinPlanAttributeInfo(PlanAttributeType.PlanState, State));
            _initialAttributeValues.Add(new SyrelinPlanAttributeInfo(PlanAttributeType.IsDeleted, IsDeleted));
        }

        /// <summary>
        /// Reads each known attribute if present and keeps the default when it is missing. State
        /// and prevstate use Enum.TryParse, so an unknown value is ignored, while cost, effort,
        /// priority and the three flags use Parse and throw on malformed text. Task duration, task
        /// times, Data and HasSystemReadWriteAccess are not read here.
        /// </summary>
        public static PlanInfo FromPlanXElement(XElement planXElement)
        {
            var result = new PlanInfo();

            var idAtt = planXElement.Attribute("saveid");
            if (idAtt != null)
            {
                result.Id = idAtt.Value;
            }

            var baseStartTimeAtt = planXElement.Attribute("st");
            if (baseStartTimeAtt != null)
            {
                result.BaseStartTimeString = (baseStartTimeAtt.Value);
            }

            var baseEndTimeAtt = planXElement.Attribute("et");
            if (baseEndTimeAtt != null)
            {
                result.BaseEndTimeString = (baseEndTimeAtt.Value);
            }

            var nameAtt = planXElement.Attribute("name");
            if (nameAtt != null)
            {
                result.Name = nameAtt.Value;
            }

            var stateAtt = planXElement.Attribute("state");
            PlanState tmpState;
            if (stateAtt != null && Enum.TryParse(stateAtt.Value, out tmpState))
            {
                result.State = tmpState;
            }

            var prevStateAtt = planXElement.Attribute("prevstate");
            PlanState tmpPrevState;
            if (prevStateAtt != null && Enum.TryParse(prevStateAtt.Value, out tmpPrevState))
            {
                result.PreviousState = tmpPrevState;
            }

            var didAtt = planXElement.Attribute("aid");
            if (didAtt != null)
            {
                // Goes through the proxy setter, so the value is parsed by ResourceId.Deserialize.
                result.IniciatorIdString = didAtt.Value;
            }

            var rIdAtt = planXElement.Attribute("rid");
            if (rIdAtt != null)
            {
                result.ResponsibleIdString = rIdAtt.Value;
            }

            var costAtt = planXElement.Attribute("cost");
            if (costAtt != null)
            {
                // Read in the invariant culture, as the serializer writes it.
                result.PlannedCost = double.Parse(costAtt.Value, CultureInfo.InvariantCulture);
            }

            var effortAtt = planXElement.Attribute("effort");
            if (effortAtt != null)
            {
                result.BaseEffort = double.Parse(effortAtt.Value, CultureInfo.InvariantCulture);
            }

            var priorityAtt = planXElement.Attribute("priority");
            if (priorityAtt != null)
            {
                result.Priority = int.Parse(priorityAtt.Value);
            }

            var idtAtt = planXElement.Attribute("id");
            if (idtAtt != null)
            {
                // Sets ProjectId directly with DeserializeOpt, which returns null for an Id.Empty
                // value, just as the ProjectIdString setter does.
                result.ProjectId = IdExtensions.DeserializeOpt(idtAtt.Value);
            }

            var iaAtt = planXElement.Attribute("ia");
            if (iaAtt != null)
            {
                result.IsApproved = bool.Parse(iaAtt.Value);
            }

            var idatAtt = planXElement.Attribute("idat");
            if (idatAtt != null)
            {
                result.IsDictionaryAdding = bool.Parse(idatAtt.Value);
            }

            var idelAtt = planXElement.Attribute("idel");
            if (idelAtt != null)
            {
                result.IsDeleted = bool.Parse(idelAtt.Value);
            }
            return result;
        }
    }
}
