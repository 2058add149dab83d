// Stand-in for Telerik UI for WPF: the Telerik.Windows.Controls.GanttView model contracts that 023's activities and dependencies implement.
using System;
using System.Collections;

namespace Telerik.Windows.Controls.GanttView
{
    /// <summary>
    /// The kind of link between two tasks. 023's BasePlanGantt and 015's SortIDAsPredIDConverter name the same kinds
    /// in the long form (FinishToStart, ...), so both spellings stand for one value.
    /// </summary>
    public enum DependencyType
    {
        FinishStart,
        StartStart,
        FinishFinish,
        StartFinish,
        FinishToStart = FinishStart,
        StartToStart = StartStart,
        FinishToFinish = FinishFinish,
        StartToFinish = StartFinish
    }

    public interface IGanttTask
    {
        string Title { get; set; }

        string Description { get; set; }

        TimeSpan Duration { get; set; }

        double Progress { get; set; }

        DateTime? Deadline { get; set; }

        IEnumerable Dependencies { get; }

        IDependency AddDependency(IGanttTask fromTask, DependencyType type);

        bool RemoveDependency(IDependency dependency);
    }

    public interface IDependency
    {
        IGanttTask FromTask { get; set; }

        DependencyType Type { get; set; }
    }

    public interface IDependant
    {
        IEnumerable Dependencies { get; }
    }

    public interface IMilestone
    {
        bool IsMilestone { get; set; }
    }

    public interface ISummary
    {
        bool IsSummary { get; }
    }

    public interface IResourceContainer
    {
        IList Resources { get; }
    }
}
