using System;
using System.Xml;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Holds the version number of stored SYRELIN data as an XML attribute.
    /// </summary>
    public class SyrelinDataVersion
    {
        [XmlAttribute("version")]
        public Int64 Version { get; set; }
    }
}
