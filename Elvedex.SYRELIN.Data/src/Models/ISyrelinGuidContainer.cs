using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Attachment with a fresh Guid on creation; equality uses only Id, not GuidId.
    /// </summary>
    public class AttachedDocument : IEquatable<AttachedDocument>, ISyrelinSerializable
    {
        public AttachedDocument()
        {
            GuidId = Guid.NewGuid();
        }

        /// <summary>
        /// Уникальный идентификатор вложения. У каждого добавленного документа он уникальный
        /// </summary>
        [XmlAttribute("guidid")]
        public Guid GuidId { get; set; }

        /// <summary>
        /// Каждый ресурс может ссылаться на один документ. Поэтому Id документов не могут повторятся
        /// </summary>
        [XmlIgnore]
        public Id Id { get; set; }

        /// <summary>
        /// Метод нужен для сериализации. Из Id невозможно вытянуть объект GUID
        /// </summary>
        [XmlAttribute("id")]
        public string IdToXml
        {
            get => Id.Serialize();
            set { Id = Id.Deserialize(value); }
        }

        /// <summary>
        /// Имя вложения
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Тип вложения 
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        public bool Equals(AttachedDocument other)
        {
            if (other == null)
            {
                return false;
            }

            return Id == other.Id;
        }

        /// <summary>
        /// Shared static instance; the field is public and can be reassigned.
        /// </summary>
        public static AttachedDocumentComparer Comparer = new AttachedDocumentComparer();
    }

    public class AttachedDocumentComparer : IEqualityComparer<AttachedDocument>
    {
        /// <summary>
        /// Two nulls are not equal here, unlike Equals which is only called on an instance.
        /// </summary>
        public bool Equals(AttachedDocument x, AttachedDocument y)
        {
            if (x == null || y == null)
            {
                return false;
            }

            return x.Id == y.Id;
        }

        public int GetHashCode(AttachedDocument obj)
        {
            // Uses only Id, matching Equals, so the comparer works for hash sets and Distinct.
            return obj.Id.GetHashCode();
        }
    }
}
