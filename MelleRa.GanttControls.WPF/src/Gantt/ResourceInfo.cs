/*
 * Holds a resource's name, numeric id and optional custom work schedule, kept both as a string and
 * as a WorkTimeSchedule object. It raises PropertyChanged so bound UI refreshes when the name or
 * either schedule form changes. Nothing here keeps the string and object forms of the schedule in
 * step with each other.
 */
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt
{
    public class ResourceInfo : INotifyPropertyChanged
    {
        private string _name;
        public string ResourceName
        {
            get { return _name; }
            set
            {
                // Setting the same string again raises no event, so bindings aren't refreshed
                // needlessly.
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("ResourceName");
                }
            }
        }

        /// <summary>
        /// Plain auto-property: changing the id raises no PropertyChanged.
        /// </summary>
        public int ResourceID { get; set; }

        private string _scheduleString;
        public string CustomScheduleString
        {
            get { return _scheduleString; }
            set
            {
                if (_scheduleString != value)
                {
                    _scheduleString = value;
                    OnPropertyChanged("CustomScheduleString");
                }
            }
        }

        private WorkTimeSchedule _schedule;
        public WorkTimeSchedule CustomSchedule
        {
            get { return _schedule; }
            set
            {
                if (_schedule != value)
                {
                    _schedule = value;
                    OnPropertyChanged("CustomSchedule");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers receive the name passed in, so it must match the property's name exactly for
        /// bindings to pick up the change.
        /// </summary>
        protected void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
