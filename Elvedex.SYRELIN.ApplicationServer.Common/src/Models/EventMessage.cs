/*
 * Row of the EventMessages table; Save writes every field except IsReceived and IsRead, and
 * SetReceived later sets IsReceived.
 */
using System;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models
{
    public class EventMessage
    {
        public Guid Id { get; set; }
        public DateTime Date { get; set; }
        public Guid TargetUserId { get; set; }
        public string Discriminator { get; set; }
        public string Message { get; set; }
        public bool IsReceived { get; set; }
        public bool IsRead { get; set; }
    }
}
