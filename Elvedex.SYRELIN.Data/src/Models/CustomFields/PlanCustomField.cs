/*
 * Describes a custom field defined on a plan: its guid, value type and name are serialized as XML
 * attributes, while Id stays out of XML.
 */
using System;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models.CustomFields
{
    [Serializable]
    public class PlanCustomField : ISyrelinSerializable
    {
        [XmlIgnore]
        public Id Id { get; set; }

        [XmlAttribute("guidid")]
        public Guid GuidId { get; set; }

        [XmlAttribute("type")]
        public CustomFieldType Type { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
    }
}
