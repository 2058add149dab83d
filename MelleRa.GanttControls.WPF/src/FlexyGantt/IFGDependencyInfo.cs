using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A dependency line of the FlexyGantt between two task items. A line drawn for a collapsed
    /// node keeps the dependency it stands for in ReroutedDependency.
    /// </summary>
    public interface IFGDependencyInfo
    {
        object StartTask { get; }

        object EndTask { get; }

        DependencyType DependencyType { get; }

        IFGDependencyInfo ReroutedDependency { get; set; }
    }
}
