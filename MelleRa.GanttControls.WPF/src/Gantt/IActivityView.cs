using System;
using MelleRa.Windows.Controls.Gantt.Model;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The row of an activity in a GanttControl: its place in the tree and its highlight state.
    /// </summary>
    public interface IActivityView : IDisposable
    {
        IActivity Activity { get; }

        IActivity ParentActivity { get; set; }

        IActivityView ParentView { get; }

        int IndentLevel { get; }

        int DisplayIndex { get; set; }

        bool IsParent { get; set; }

        bool IsExpanded { get; set; }

        bool IsVisible { get; }

        bool IsHighlighted { get; set; }

        bool IsRelatedItemHighlighted { get; set; }

        string PredecessorIndexString { get; set; }

        void ReparentView(IActivityView parent);

        event EventHandler ExpandedChanged;
    }
}
