/*
 * Keeps a serializable list of stage summaries taken from works: UpdatePlanStages makes one
 * PlanStage per work flagged IsStage, copying its id, name, completion percent, end time and
 * resource id. The resource id travels through the ResourceIdString proxy.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    [Serializable]
    public class PlanStage
    {
        /// <summary>
        /// Defaults keep every property non-null, so ResourceIdString can serialize a stage that
        /// was never filled from a work.
        /// </summary>
        public PlanStage()
        {
            WorkId = Guid.Empty;
            Name = string.Empty;
            ComplitePercent = 0;
            EndTime = DateTime.MinValue;
            ResourceId = new ResourceId();
        }

        public PlanStage(Work work)
        {
            WorkId = work.GuidId;
            Name = work.TaskName;
            ComplitePercent = work.ComplitePercent;
            EndTime = work.EndTime;
            // A work without a resource gets an empty ResourceId rather than null.
            ResourceId = work.Resource?.ResourceId ?? new ResourceId();
        }

        [XmlAttribute("WorkId")]
        public Guid WorkId { get; set; }

        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Percent")]
        public double ComplitePercent { get; set; }

        [XmlAttribute("EndTime")]
        public DateTime EndTime { get; set; }

        [XmlAttribute("ResourceId")]
        public string ResourceIdString
        {
            get { return ResourceId.Serialize(); } 
            set { ResourceId = ResourceId.Deserialize(value); }
        }

        [XmlIgnore]
        public ResourceId ResourceId { get; set; }


    }
    [Serializable]
    public class PlanStages
    {
        public PlanStages()
        {
            Stages = new ObservableCollection<PlanStage>();
        }

        [XmlArray("Stages")]
        [XmlArrayItem("Stage")]
        public ObservableCollection<PlanStage> Stages { get; set; }

        public void UpdatePlanStages(ObservableCollection<Work> Works)
        {
            // A new collection replaces the old one instead of clearing it, so handlers attached
            // to the previous collection's events see no change.
            Stages = new ObservableCollection<PlanStage>();

            foreach (var work in Works.Where(x => x.IsStage).ToList())
            {
                Stages.Add(new PlanStage(work));
            }
        }
    }
}
