// Stand-in for Telerik UI for WPF: Telerik.Windows.Core hierarchy and editing contracts that 023 implements and reads.
using System.Collections;

namespace Telerik.Windows.Core
{
    /// <summary>
    /// A row of a hierarchical view: the source item and its index among the shown rows.
    /// </summary>
    public class HierarchicalItem
    {
        public HierarchicalItem(object sourceItem, int index)
        {
            SourceItem = sourceItem;
            Index = index;
        }

        public object SourceItem { get; }

        public int Index { get; }
    }

    public interface IHierarchical
    {
        IEnumerable Children { get; }
    }

    public interface IEditableHierarchical
    {
        void InsertChildAtIndex(object item, int index);

        void Remove(object item);
    }

    public interface IStateProvider
    {
        object SaveState();

        void LoadState(object state);
    }

    public interface IObjectEditor
    {
        object EditedObject { get; }

        bool BeginEdit(object item);

        bool CommitEdit();

        bool CancelEdit();
    }

    public interface IObjectEditingObserver
    {
        bool OnObjectEditing(object item);

        bool OnObjectSaving(object item);

        void OnObjectEdited(object item, object oldState);
    }
}
