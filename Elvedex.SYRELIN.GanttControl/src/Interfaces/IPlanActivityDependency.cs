using System;
using System.ComponentModel;
using Telerik.Windows.Controls.GanttView;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.Interfaces
{
    /// <summary>
    /// A link between two plan activities, with a lag, that can be disposed and reports its
    /// property changes.
    /// </summary>
    public interface IPlanActivityDependency : IDependency, IDisposable, INotifyPropertyChanged
    {
        IPlanActivity FromActivity { get; }

        IPlanActivity ToActivity { get; }

        TimeSpan Lag { get; set; }

        /// <summary>
        /// Start of the ToActivity that this link gives, based on FromActivity and Lag.
        /// </summary>
        DateTime ComputeLatestToActivityStartTime();

        /// <summary>
        /// For PERT definition of dependency, puts the ToActivity to after FromActivity.
        /// </summary>
        void EnsureActivityOrder();

        Object Tag { get; set; }
    }
}
