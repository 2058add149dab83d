/*
 * Rebuilds XML without namespaces, and turns a string into a UTF-8 stream ready to read.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Elvedex.SYRELIN.Common.Helpers
{
    public static class XmlHelper
    {
        public static string RemoveAllNamespaces(string xmlDocument)
        {
            return RemoveAllNamespaces(XElement.Parse(xmlDocument)).ToString();
        }

        public static XElement RemoveAllNamespaces(XElement xmlDocument)
        {
            // An element with child elements is rebuilt from its local name and its cleaned
            // children only, so its attributes are not carried over; a leaf keeps its text and its
            // attributes except xmlns declarations.
            if (xmlDocument.HasElements)
            {
                return new XElement(xmlDocument.Name.LocalName,
                    xmlDocument.Elements().Select(RemoveAllNamespaces));
            }

            var xElement = new XElement(xmlDocument.Name.LocalName) { Value = xmlDocument.Value };

            foreach (var a in xmlDocument.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                xElement.Add(a);
            }

            return xElement;
        }

        public static Stream GenerateStreamFromString(string value)
        {
            var memoryStream = new MemoryStream();
            var streamWriter = new StreamWriter(memoryStream, Encoding.UTF8);
            streamWriter.Write(value);
            streamWriter.Flush();
            // Rewound so a reader starts at the first byte; the writer is not disposed because
            // that would close the stream, which the caller now owns.
            memoryStream.Position = 0;
            return memoryStream;
        }
    }
}
