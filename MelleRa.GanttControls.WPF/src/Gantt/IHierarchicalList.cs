namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// A flattened tree whose items can be found by their index among the visible ones.
    /// </summary>
    public interface IHierarchicalList
    {
        int VisibleIndexOf(object view);

        object this[int i] { get; }
    }
}
