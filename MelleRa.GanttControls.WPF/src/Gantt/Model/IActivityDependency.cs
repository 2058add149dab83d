using System;
using System.ComponentModel;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// A dependency between two activities of a model.
    /// </summary>
    public interface IActivityDependency : INotifyPropertyChanged, IDisposable
    {
        IActivity FromActivity { get; }

        IActivity ToActivity { get; }

        DependencyType Type { get; set; }

        TimeSpan Lag { get; set; }

        DateTime ComputeLatestToActivityStartTime();

        void EnsureActivityOrder();
    }
}
