using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Elvedex.Common
{
    /// <summary>
    /// Статический класс для сериализации и десериализации объекта в xml
    /// </summary>
    public class DataSerializer
    {
        /// <summary>
        /// десереализовать объект из xml строки
        /// </summary>
        /// <typeparam name="T">тип объекта</typeparam>
        /// <param name="xmlString">xml отображение объекта</param>
        /// <returns>возвращает десереализованный объект</returns>
        public static T DeserializeData<T>(string xmlString)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            // A document containing a DTD fails with an XmlException, and no external resource is
            // resolved.
            var reader = XmlReader.Create(new StringReader(xmlString),
                                          new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            return (T)xmlSerializer.Deserialize(reader);
        }

        /// <summary>
        /// сериализовать данные в строку
        /// </summary>
        /// <param name="data">данные для сериализации</param>
        /// <returns>xml отображение</returns>
        public static string SerealizeData(object data)
        {
            // Uses the runtime type, so derived objects are written with their own members. A null
            // data argument throws NullReferenceException.
            var xmlSerializer = new XmlSerializer(data.GetType());
            var stringWriter = new StringWriter();
            xmlSerializer.Serialize(stringWriter, data);
            return stringWriter.ToString();
        }
    }
}
