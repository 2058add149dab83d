/*
 * Links a task GUID string to an outer task Id. The id is stored in the XML attribute oti as the
 * text of its Value and parsed back with new Guid, which throws on malformed input.
 */
using System;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    [Serializable]
    public class OuterTask
    {
        [XmlAttribute("tg")]
        public string TaskGuid { get; set; }

        [XmlIgnore]
        public Id OuterTaskId { get; set; }

        [XmlAttribute("oti")]
        public string XmlOuterTaskId
        {
            get => OuterTaskId.Value.ToString();
            set => OuterTaskId = new Id(new Guid(value));
        }
    }
}
