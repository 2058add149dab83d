using System;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Служит для мониторинга платежа в календаре. Некоторые данные в этом классе необходимы для удобного доступа,
    /// другие для мящего пересохранения, третьи для экспорта\импорта
    /// </summary>
    public class Payment
    {
        private double _amount;

        public Payment()
        {
        }

        /// <summary>
        /// These attribute names are the stored XML format for a payment.
        /// </summary>
        [XmlAttribute("guidid")]
        public Guid Guid { get; set; }

        [XmlAttribute("ReceivingDate")]
        public DateTime ReceivingDate { get; set; }

        [XmlAttribute("Amount")]
        public double Amount
        {
            get { return _amount; }
            set
            {
                // Negative amounts are clamped to zero, including values read from XML. For
                // example, -50 is stored as 0.
                _amount = value < 0 ? 0 : value;
            }
        }

        [XmlAttribute("Comment")]
        public string Comment { get; set; }
    }
}
