/*
 * Holds the shared header of a plan as XML attributes: identity, name, author, timestamps and
 * service text. The author is kept as a ResourceId in code but travels in XML only as the text
 * produced by AuthorIdString.
 */
using System;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public class BasePlan
    {
        /// <summary>
        /// Базовый план
        /// </summary>
        public BasePlan()
        {
            // A fresh Id and the local time are set here. XmlSerializer runs this before reading,
            // so any attribute absent from the XML keeps these values.
            Id = Guid.NewGuid();
            CreationTime = DateTime.Now;
            ModificationTime = CreationTime;
        }

        #region Данные
        [XmlAttribute("guidid")]
        public Guid Id { get; set; }
        [XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>
        /// Идентификатор пользователя создавшего данный план (информация, используемая только на стороне сервера)
        /// </summary>
        [XmlIgnore]
        public ResourceId AuthorId { get; set; }
        [XmlAttribute("aid")]
        public string AuthorIdString
        {
            get
            { return AuthorId.Serialize(); }
            set
            { AuthorId = ResourceId.Deserialize(value); }
        }
        [XmlAttribute("ctime")]
        public DateTime CreationTime { get; set; }
        [XmlAttribute("mtime")]
        public DateTime ModificationTime { get; set; }
        [XmlAttribute("info")]
        public string ServiceInfo { get; set; }
        #endregion
    }
}
