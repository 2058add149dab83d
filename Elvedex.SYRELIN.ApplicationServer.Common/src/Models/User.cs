/*
 * A connected user: ResourceId selects their event messages, and DatabaseName selects the database
 * the message service connects to.
 */
using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Models
{
    public class User
    {
        public Guid ResourceId { get; set; }
        public string UserName { get; set; }
        public string DatabaseName { get; set; }
        public HashSet<string> ConnectionIds { get; set; }
        public HashSet<string> Groups { get; set; }
    }
}
