/*
 * Abstract base for gantt resources: subclasses supply the name, id and work-time schedule, and
 * call OnPropertyChanged from their setters to notify listeners. ToString returns ResourceName,
 * and Dispose does nothing.
 */
using System;
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Base type for gantt resources.
    /// </summary>
    public abstract class BaseGanttResource : IGanttResource, INotifyPropertyChanged, IDisposable
    {
        #region IGanttResource Members

        public abstract string ResourceName { get; set; }
        public abstract string ResourceID { get; set; }
        public abstract WorkTimeSchedule Schedule { get; set; }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; no notification is raised
        /// without one.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public override string ToString()
        {
            return ResourceName;
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}
