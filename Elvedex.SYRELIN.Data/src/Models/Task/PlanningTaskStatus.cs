/*
 * Task notification states plus planning task statuses. The statuses use XML values equal to their
 * implicit numbers, 0 to 5, and each carries a Description key.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Elvedex.SYRELIN.Data.Models.Task
{
    /// <summary>
    /// NotificationState has no XML attributes, so XmlSerializer writes it by member name.
    /// </summary>
    public enum NotificationState
    {
        New,
        Returned,
        Started,
        Revoked,
        Completed,
        Confirmed
    }

    [Serializable]
    public enum PlanningTaskStatus
    {
        [XmlEnum("0")]
        [Description("NoneTask")]
        None,

        [XmlEnum("1")]
        [Description("GivenTask")]
        Given,

        [XmlEnum("2")]
        [Description("PlanningStarted")]
        Start,

        [XmlEnum("3")]
        [Description("BreakTask")]
        Break,

        [XmlEnum("4")]
        [Description("ReadyTask")]
        Ready,

        [XmlEnum("5")]
        [Description("PlanningFinished")]
        Finish
    }
}
