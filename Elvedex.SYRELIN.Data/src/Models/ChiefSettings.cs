/*
 * Holds an optional chief ResourceId, written to and read from the ChiefId XML element as a string
 * through the ResourceIdEx helpers.
 */
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public class ChiefSettings
    {
        [XmlIgnore] 
        public ResourceId? ChiefId { get; set; }

        [XmlElement(ElementName = "ChiefId")]
        public string ChiefIdString
        {
            get => ResourceIdEx.Serialize(ChiefId);
            set => ChiefId = ResourceIdEx.DeserializeOpt(value);
        }
    }
}
