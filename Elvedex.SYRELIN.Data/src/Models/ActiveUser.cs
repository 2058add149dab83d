/*
 * Pairs a user name with a ResourceId. XML sees the id only as the string attribute ui, which is
 * converted both ways by ResourceId Serialize and Deserialize.
 */
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public class ActiveUser
    {
        [XmlIgnore]
        public ResourceId ResourceId { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("ui")]
        public string ResourseIdString
        {
            get => ResourceId.Serialize();
            set => ResourceId = ResourceId.Deserialize(value);
        }
    }
}
