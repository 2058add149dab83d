/*
 * Pairs an XML element and its XElementType with a guid; the constructor stores its
 * previousElementGuid argument as ParentElementGuid.
 */
using System;
using System.Xml.Linq;

namespace Elvedex.SYRELIN.Merge
{
    public class InsertElement
    {
        public InsertElement(XElementType type, XElement xElement, string previousElementGuid)
        {
            Type = type;
            XElement = xElement;
            ParentElementGuid = previousElementGuid;
        }

        public XElementType Type { get; set; }
        public XElement XElement { get; set; }
        public string ParentElementGuid { get; set; }
    }
}
