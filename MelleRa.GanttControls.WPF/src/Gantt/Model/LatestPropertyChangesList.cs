/*
 * A lookup list of property-name strings belonging to one activity, where each string serves as
 * its own key, with a free Tag slot for caller data.
 */
namespace MelleRa.Windows.Controls.Gantt.Model
{
    public class LatestPropertyChangesList : MelleRa.GanttControls.ModelsUtils.LookUpList<string,string>
    {
        IActivity _parentActivity;
        public LatestPropertyChangesList(IActivity activity)
        {
            _parentActivity = activity;
        }

        public IActivity ParentActivity { get { return _parentActivity; } }

        protected override string GetKeyFromValue(string value)
        {
            return value;
        }

        public object Tag { get; set; }

        protected override void ClearItems()
        {
            if (this.Count == 0)
            {
                return;
            }
            // Removes the items one at a time from the end, so every removal passes through
            // RemoveAt instead of a single bulk clear, and no index shifts during the loop.
            for (int i = this.Count - 1; i >= 0; i--)
            {
                this.RemoveAt(i);
            }
        }
    }

}
