/*
 * Event args for ProvideDefaultWbsid. They pass an activity with its indent level and its index
 * within its parent, and a handler returns the generated WBS id through DefaultWbsid.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    /// <summary>
    /// A default WBSID is generated based on the Activity.IndetLevel, Activity.Index values.
    /// </summary>
    public delegate void ProvideDefaultWbsidHandler(Object sender, ProvideDefaultWbsidEventArgs args);

    public class ProvideDefaultWbsidEventArgs : EventArgs
    {
        public ProvideDefaultWbsidEventArgs(IPlanActivity activity, Int32 indentLevel, Int32 indexInParent)
        {
            this.Activity = activity;
            this.IndentLevel = indentLevel;
            this.IndexInParent = indexInParent;
        }

        #region Properties
        public IPlanActivity Activity { get; private set; }
        public Int32 IndentLevel { get; private set; }
        public Int32 IndexInParent { get; private set; }
        /// <summary>
        /// This is the only writable property; it stays null until a handler assigns a value.
        /// </summary>
        public String DefaultWbsid { get; set;}
        #endregion
    }
}
