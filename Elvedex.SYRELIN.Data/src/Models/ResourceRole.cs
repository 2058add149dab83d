/*
 * Resource roles whose XML values match their numbers: Position is 4, though it is declared before
 * Department at 2 and GroupCompany at 3.
 */
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    public enum ResourceRole
    {
        [XmlEnum("0")]
        None,
        [XmlEnum("1")]
        Resource,
        [XmlEnum("4")] 
        Position = 4,
        [XmlEnum("2")]
        Department = 2,
        [XmlEnum("3")]
        GroupCompany = 3
    }
}
