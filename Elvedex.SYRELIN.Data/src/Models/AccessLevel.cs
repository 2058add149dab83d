/*
 * Access levels whose XML values differ from declaration order: NotSet is written as -1,
 * ReadDecompose as 3 and ReadWrite as 2.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public enum AccessLevel
    {
        [XmlEnum("-1")]
        NotSet,
        [XmlEnum("0")]
        [Description("NoAccess")]
        Deny,
        [XmlEnum("1")]
        [Description("Read")]
        Read,
        [XmlEnum("3")]
        [Description("ReadDecompose")]
        ReadDecompose,
        [XmlEnum("2")]
        [Description("ReadWrite")]
        ReadWrite
    }
}
