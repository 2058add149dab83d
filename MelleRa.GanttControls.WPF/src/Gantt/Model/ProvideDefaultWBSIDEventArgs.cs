/*
 * Event data offering an activity and a proposed WBS ID that handlers may replace through
 * NewWBSID, along with the activity's child index.
 */
using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class ProvideDefaultWBSIDEventArgs : EventArgs
    {
        private string newWbs;
        private int childIndex;

        public IActivity Activity { get; private set; }

        public string NewWBSID
        {
            get { return newWbs; }
            set { newWbs = value; }
        }

        private ActivitiesCollection _collection;
        /// <summary>
        /// Returns the index given at construction. When that index was -1, it looks the activity
        /// up in its containing collection instead, which then must not be null.
        /// </summary>
        public int GetActivityChildIndex()
        {
            if (childIndex != -1)
            {
                return childIndex;
            }

            return _collection.IndexOf(Activity);
        }

        internal ProvideDefaultWBSIDEventArgs(IActivity activity, string newWbs, int childIndex, ActivitiesCollection containingCollection)
        {
            Activity = activity;
            NewWBSID = newWbs;
            _collection = containingCollection;
            this.childIndex = childIndex;
        }
    }
}
