using System;

namespace MelleRa.Windows.Controls.FlexyGantt
{
    /// <summary>
    /// A node of the FlexyGantt's flattened tree, wrapping one item of the data source.
    /// </summary>
    public interface IFlexyNodeData : IDisposable
    {
        object Data { get; }

        int SortOrder { get; set; }

        int DisplayIndex { get; set; }
    }
}
