using MelleRa.GanttControls.ModelsUtils;
using Elvedex.SYRELIN.GanttControl.Interfaces;

namespace Elvedex.SYRELIN.GanttControl.Models.Addings
{
    /// <summary>
    /// A list of string removing any duplicate entries
    /// </summary>
    public class LatestPropertyChangesList : LookUpList<string, string>
    {
        public LatestPropertyChangesList(IPlanActivity activity)
        {
            ParentActivity = activity;
        }

        /// <summary>
        /// Returns the ParentActivity passed in the constructor
        /// </summary>
        public IPlanActivity ParentActivity { get; }

        /// <summary>
        /// Returns the value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        protected override string GetKeyFromValue(string value)
        {
            return value;
        }

        /// <summary>
        /// Arbitrary object for use by client code
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Clears the pending list
        /// </summary>
        protected override void ClearItems()
        {
            if (Count == 0)
            {
                return;
            }
            // Removes one item at a time through RemoveAt rather than a bulk clear. Going from the
            // end keeps the remaining indexes valid while removing.
            for (int ix = Count - 1; ix >= 0; ix--)
            {
                RemoveAt(ix);
            }
        }
    }
}
