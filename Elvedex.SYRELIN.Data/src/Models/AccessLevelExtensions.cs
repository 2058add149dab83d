/*
 * Turns an AccessLevel value into the Name of the XmlEnum attribute on its enum member, found by
 * reflection. A value with no matching named member raises an Exception, and so does a member
 * without that attribute.
 */
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public static class AccessLevelExtensions
    {
        public static object GetSerialized(this AccessLevel value)
        {
            var memInfo = typeof(AccessLevel).GetMember(value.ToString()).FirstOrDefault();
            if (memInfo == null)
            {
                throw new Exception("Некорректное значение AccessLevel = " + value.ToString());
            }

            var attributes = memInfo.GetCustomAttributes(false).OfType<XmlEnumAttribute>().FirstOrDefault();
            if (attributes == null)
            {
                throw new Exception("Отсутствует атрибут XmlEnum для значения AccessLevel = " + value.ToString());
            }

            return attributes.Name;
        }
    }
}
