using System;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public class Baseline
    {
        /// <summary>
        /// A parameterless constructor is required by XmlSerializer.
        /// </summary>
        public Baseline()
        {
        }

        /// <summary>
        /// Базовый план. Запланированный в нём период для рассматриваемой работы берётся из словаря с данными о плане для объекта типа TodoPlanPart 
        /// </summary>
        /// <param name="guid">Id БП, добавляемого этой работе</param>
        /// <param name="startDate">Дата начала запланированного в БП времени работы</param>
        /// <param name="endDate">Дата окончания запланированного в БП времени работы</param>
        public Baseline(Guid guid, DateTime startDate, DateTime endDate)
        {
            Guid = guid;
            StartDate = startDate;
            EndDate = endDate;
        }

        #region Данные
        /// <summary>
        /// The short attribute names "guidid", "st" and "et" make up the stored XML format.
        /// Renaming them makes existing data unreadable.
        /// </summary>
        [XmlAttribute("guidid")]
        public Guid Guid { get; set; }
        [XmlAttribute("st")]
        public DateTime StartDate { get; set; }
        [XmlAttribute("et")]
        public DateTime EndDate { get; set; }
        #endregion
    }
}
