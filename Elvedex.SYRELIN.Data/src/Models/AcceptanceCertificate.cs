/*
 * Holds one acceptance certificate's date, number, amount and comment; XmlSerializer writes each
 * as an attribute with the same name.
 */
using System;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Акт приемки-сдачи работ по плану.
    /// </summary>
    public class AcceptanceCertificate
    {
        /// <summary>
        /// Not nullable, so this attribute is always written.
        /// </summary>
        [XmlAttribute("Date")]
        public DateTime Date { get; set; }

        [XmlAttribute("Number")]
        public string Number { get; set; }

        [XmlAttribute("Amount")]
        public double Amount { get; set; }

        [XmlAttribute("Comment")]
        public string Comment { get; set; }
    }
}
