/*
 * Per-user store of event messages, implemented by EventMessageService; each operation returns a
 * Task and works in the database named by the user.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.ApplicationServer.Common.Models;

namespace Elvedex.SYRELIN.ApplicationServer.Common.Interfaces
{
    public interface IEventMessageService
    {
        Task SetReceived(User user, Guid messageId);
        Task Delete(User user, Guid messageId);
        Task Update(User user, EventMessage message);
        Task Save(User user, IEnumerable<EventMessage> messages);
        Task<List<EventMessage>> GetAllForUser(User user);
        Task<List<EventMessage>> GetUnreceivedForUser(User user);
    }
}
