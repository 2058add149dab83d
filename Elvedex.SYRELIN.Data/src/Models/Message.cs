/*
 * Holds one message as plain settable properties: identifier, send time, author, subject and body.
 */
using System;
using Elvedex.SYRELIN.Common;

namespace Elvedex.SYRELIN.Data.Models
{
    public class Message
    {
        public Id Id { get; set; }
        public DateTime SendDate { get; set; }
        public string Author { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
