/*
 * Declares a callback that maps a parent activity to a double progress value, and event args that
 * carry that parent, fixed at construction.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    public delegate Double CustomProgressCalculationCallback(IPlanActivity parentActivity);

    public class CustomProgressCalculationEventArgs : EventArgs
    {
        public CustomProgressCalculationEventArgs(IPlanActivity parentActivity)
        {
            ParentActivity = parentActivity;
        }
        
        #region Properties
        public IPlanActivity ParentActivity { get; private set; }
        #endregion
    }
}
