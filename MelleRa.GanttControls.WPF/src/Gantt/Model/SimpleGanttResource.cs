using MelleRa.GanttControls.HierarchicalModel;

using System.Linq;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Simple resource model that extends from BaseGanttResource in such a way that
    /// do not require further overriding.
    /// </summary>
    public class SimpleGanttResource : BaseGanttResource
    {
        string _name, _id;

        /// <summary>
        /// Returns/Sets the Resource name.
        /// </summary>
        public override string ResourceName
        {
            get
            {
                return _name;
            }
            set
            {
                // A notification is raised only when the value actually changes.
                if (value != _name)
                {
                    _name = value;
                    OnPropertyChanged("ResourceName");
                }
            }
        }

        /// <summary>
        /// Returns/Sets Resource ID.
        /// </summary>
        public override string ResourceID
        {
            get
            {
                // With no ID set (null or empty), the name serves as the ID. Renaming then changes
                // ResourceID without raising a ResourceID notification.
                if (string.IsNullOrEmpty(_id))
                {
                    return _name;
                }
                return _id;
            }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("ResourceID");
                }
            }
        }

        /// <summary>
        /// Returns/Sets the Schedule.
        /// </summary>
        public override WorkTimeSchedule Schedule
        {
            // When this is left null, load tracking falls back to the model's WorkTimeSchedule.
            get;
            set;
        }

        /// <summary>
        /// Returns Resource name.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ResourceName;
        }
    }
}
