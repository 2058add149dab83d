/*
 * Immutable record of one task status change: the task id and subject, the new and previous
 * TaskStatus, and the time of the change.
 */
using System;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public class TaskChanging
    {
        public TaskChanging(int taskId, string subject, TaskStatus state, TaskStatus previousState, DateTime changeTime)
        {
            TaskId = taskId;
            Subject = subject;
            State = state;
            PreviousState = previousState;
            ChangeTime = changeTime;
        }

        public int TaskId { get; }

        public string Subject { get; }

        public TaskStatus State { get; }

        public TaskStatus PreviousState { get; }

        public DateTime ChangeTime { get; }
    }
}
