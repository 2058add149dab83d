/*
 * Passes a dependency's preceding and successor activities to handlers, which give their answer
 * through the writable Value field.
 */
using System;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    public delegate void ShouldEnforceDependencyConstraintsHandler(Object sender, EnforceDependencyConstraintsEventArgs args);

    public class EnforceDependencyConstraintsEventArgs : EventArgs
    {
        public EnforceDependencyConstraintsEventArgs(IPlanActivity preceding, IPlanActivity successor)
        {
            this.PrecedingActivity = preceding;
            this.SuccessorActivity = successor;
        }

        #region Properties
        public IPlanActivity PrecedingActivity { get; private set; }

        public IPlanActivity SuccessorActivity { get; private set; }

        /// <summary>
        /// Value starts as true, so constraints stay enforced unless a handler sets it to false.
        /// With several handlers, the last one to write wins.
        /// </summary>
        public Boolean Value = true;
        #endregion
    }
}
