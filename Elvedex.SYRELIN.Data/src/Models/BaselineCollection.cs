/*
 * Maps baseline ids to time periods and reads and writes itself as a flat run of "bl" elements,
 * each with id, start and finish attributes, inside whatever element the outer serializer writes.
 * WriteXml emits the entries, and ReadXml walks the sibling nodes and hands each one to
 * ReadBasePlan, which parses and stores it.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public class BaselineCollection : Dictionary<Guid, SyrelinTimePeriod>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            if (!reader.IsEmptyElement)
            {
                // Reads nodes until the first one that is not "bl", normally the closing tag,
                // which ReadEndElement then consumes. An empty element is read past below.
                while (reader.Read())
                {
                    if (reader.Name != "bl")
                    {
                        break;
                    }

                    ReadBasePlan(reader);
                }

                reader.ReadEndElement();
            }
            else
            {
                reader.Read();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var key in Keys)
            {
                var value = this[key];

                writer.WriteStartElement("bl");
                writer.WriteAttributeString("id", key.ToString());
                // The "s" pattern writes year-month-dayThour:minute:second with no fraction or
                // offset, so 500 ms on a BeginDate is lost on the way back.
                writer.WriteAttributeString("start", value.BeginDate.ToString("s"));
                writer.WriteAttributeString("finish", value.EndDate.ToString("s"));
                writer.WriteEndElement();
            }
        }

        // Считывает атрибуты узла с данными об одном базовом плане из xml 
        private void ReadBasePlan(XmlReader reader)
        {
            Guid? guid = null;
            DateTime? start = null, finish = null;

            // Attributes are matched by name in any order, and unknown ones are skipped.
            for (var i = 0; i < reader.AttributeCount; i++)
            {
                reader.MoveToAttribute(i);

                switch (reader.Name)
                {
                    case "id":
                        // Malformed text throws FormatException from Parse, not the XmlException
                        // below.
                        guid = Guid.Parse(reader.Value);
                        break;
                    case "start":
                        start = DateTime.Parse(reader.Value);
                        break;
                    case "finish":
                        finish = DateTime.Parse(reader.Value);
                        break;
                }
            }

            // An entry missing any of the three attributes stops the whole read with XmlException,
            // while a repeated id simply replaces the earlier period.
            if (guid.HasValue && start.HasValue && finish.HasValue)
            {
                this[guid.Value] = new SyrelinTimePeriod(start.Value, finish.Value);
            }
            else
            {
                throw new XmlException("Invalid BaselineCollection xml!");
            }
        }
    }
}
