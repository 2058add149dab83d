namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A data item that asks for its expander to be shown even while it has no children.
    /// </summary>
    public interface IHasHierarchyViewInfo
    {
        bool AlwaysShowExpander { get; }
    }
}
