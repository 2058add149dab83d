/*
 * Contract for writing events and reading log records back. Every query can be filtered by a time
 * range. Plan state and activity assignment queries can also be filtered by an identifier.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Log;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IEventLogService
    {
        Task LogEvent(IEventType eventType);

        Task<List<EventLogRecord>> GetPlanStateEvents(DateTime from, DateTime to);
        Task<List<EventLogRecord>> GetPlanStateEvents(Id planId);
        Task<List<EventLogRecord>> GetActivityAssignmentEvents(DateTime from, DateTime to);
        Task<List<EventLogRecord>> GetActivityAssignmentEvents(Guid activityId);
        Task<List<EventLogRecord>> GetResourceStateEvents(DateTime from, DateTime to);
    }
}
