using System;
using System.ComponentModel;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A resource that activities are assigned to, with its own working time.
    /// </summary>
    public interface IGanttResource : INotifyPropertyChanged, IDisposable
    {
        string ResourceID { get; set; }

        string ResourceName { get; set; }

        WorkTimeSchedule Schedule { get; set; }
    }
}
