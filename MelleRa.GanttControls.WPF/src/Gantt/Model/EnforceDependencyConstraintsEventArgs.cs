/*
 * Event data naming an activity, with an Enforce flag that starts true and that handlers may set
 * to false.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class EnforceDependencyConstraintsEventArgs : EventArgs
    {
        private IActivity activity;
        /// <summary>
        /// Defaults to true, so enforcement stays on unless a handler clears it.
        /// </summary>
        private bool enforce = true;

        public EnforceDependencyConstraintsEventArgs(IActivity activity)
        {
            this.activity = activity;
        }
         
        public IActivity Activity
        {
            get { return activity; }
        }

        public bool Enforce
        {
            get { return enforce; }
            set { enforce = value; }
        }
    }
}
