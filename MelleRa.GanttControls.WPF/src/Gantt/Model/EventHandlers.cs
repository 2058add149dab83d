using System;

namespace MelleRa.Windows.Controls.Gantt.Model
{
    public delegate void ProvideDefaultWBSIDHandler(object sender, ProvideDefaultWBSIDEventArgs args);

    public delegate void ShouldEnforceDependencyConstraintsHandler(object sender, EnforceDependencyConstraintsEventArgs args);

    public delegate void ConvertResourceListFromResourceStringHandler(object sender, ConvertResourceListFromResourceStringEventArgs args);

    public delegate void AdjustStartTimeForConstraintsEventHandler(object sender, AdjustStartTimeEventArgs args);

    public delegate void NewActivityAddedEventHandler(object sender, NewActivityAddedEventArgs args);

    public delegate void ActivityEventHandler(object sender, ActivityEventArgs args);

    /// <summary>
    /// Returns false for an activity that is to be filtered out.
    /// </summary>
    public delegate bool FilterActivitesCallback(IActivity activity);

    /// <summary>
    /// Returns the progress percent of a parent activity.
    /// </summary>
    public delegate double CustomProgressCalculationCallback(IActivity parentActivity);
}
