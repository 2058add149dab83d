/*
 * Task statuses whose XML values equal their implicit numbers, 0 to 6. Description keys differ
 * from member names: for example, Hand is described as Given and Break as Revoked.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models
{
    [Serializable]
    public enum TaskStatus
    {
        [XmlEnum("0")]
        [Description("NoneTask")]
        None,

        [XmlEnum("1")]
        [Description("PlannedToGive")]
        DontHand,

        [XmlEnum("2")]
        [Description("Given")]
        Hand,

        [XmlEnum("3")]
        [Description("InWork")]
        Start,

        [XmlEnum("4")]
        [Description("ReadyTask")]
        Ready,

        [XmlEnum("5")]
        [Description("TaskFinish")]
        Finish,

        [XmlEnum("6")]
        [Description("Revoked")]
        Break
    }
}
