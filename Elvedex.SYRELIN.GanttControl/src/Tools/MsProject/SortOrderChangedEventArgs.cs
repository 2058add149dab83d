/*
 * Event args for a task's sort order change, with the old and new values fixed at construction.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Tools.MsProject
{
    public delegate void SortOrderChangedEventHandler(object sender, SortOrderChangedEventArgs args);

    public class SortOrderChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The values are stored as given; nothing checks that they differ.
        /// </summary>
        public SortOrderChangedEventArgs(IPlanActivity task, int oldValue, int newValue)
        {
            Task = task;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public IPlanActivity Task { get; private set; }
        public int OldValue { get; private set; }
        public int NewValue { get; private set; }
    }
}
