using System.Collections;
using MelleRa.Windows.Controls.Gantt;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    public delegate void NodeExpansionStateChangedEventHandler(object sender, NodeExpansionStateChangedEventArgs args);

    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs args);

    /// <summary>
    /// Returns the collapsible grid item that holds the task, or null when the task is not in the
    /// grid's node path.
    /// </summary>
    public delegate object GetCollapsibleParentCallback(object task);

    /// <summary>
    /// Returns the visible item under the collapsed root that stands for the task.
    /// </summary>
    public delegate object GetVisibleParentCallback(object task, object rootItem);

    /// <summary>
    /// Creates the dependency drawn in place of one whose end lies in a collapsed node.
    /// </summary>
    public delegate IFGDependencyInfo CreteReroutedDependencyCallback(object startTask, object endTask, DependencyType type);

    public delegate IEnumerable GetGridChildrenOfParentCallback(object parent);

    public delegate bool GetExpandedStateCallback(object item);
}
