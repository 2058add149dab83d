/*
 * Reads fixed XML attributes (guidid, uid, level, parentid, predind, spid) and finds the first
 * element by guid or uid, or null. GetParentId and GetSubPlanId give null for a missing attribute;
 * GetGuid, GetIdentLevel and GetPredcessorsList throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Elvedex.SYRELIN.Merge
{
    static public class XElementExtensions
    {
        static public XElement FindByGuid(this List<XElement> list, string guid)
        {
            // The string cast gives null for a missing attribute, so a null guid matches the first
            // element without guidid.
            return list.FirstOrDefault(w => (string) w.Attribute("guidid") == guid);
        }

        static public XElement FindByGuid(this IEnumerable<XElement> list, string guid)
        {
            return list.FirstOrDefault(w => (string)w.Attribute("guidid") == guid);
        }

        static public XElement FindByUid(this IEnumerable<XElement> list, string uid)
        {
            return list.FirstOrDefault(w => (string)w.Attribute("uid") == uid);
        }

        static public string GetGuid(this XElement element)
        {
            return element.Attribute("guidid").Value;
        }

        static public int GetIdentLevel(this XElement element)
        {
            // "3" gives 3; text that is not a number, such as "2a", throws FormatException.
            return Convert.ToInt32(element.Attribute("level").Value);
        }

        static public string GetParentId(this XElement element)
        {
            return element.Attribute("parentid")?.Value;
        }

        static public bool HasPredcessors(this XElement element)
        {
                return element.Attribute("predind") == null
                    ? false
                    : !string.IsNullOrEmpty(element.Attribute("predind")?.Value);
        }


        static public List<string> GetPredcessorsList(this XElement element)
        {
            // Nothing is trimmed, so "a, b" yields "a" and " b", and an empty value yields one
            // empty string.
            return element.Attribute("predind").Value
                .Split(',')
                .ToList();
        }

        static public string GetSubPlanId(this XElement element)
        {
            return element.Attribute("spid")?.Value;
        }
    }

    public enum XElementType
    {
        Work,
        Act,
        I,
        Link,
        UserRight,
        AttachDoc,
        Other
    }
}
