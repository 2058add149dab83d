using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.ViewModel.UndoRedo
{
    /// <summary>
    /// Undo data of a child-work insertion: the added works and a copy of the parent as it was
    /// before it became a parent.
    /// </summary>
    public class UndoRedoInsertChildTaskStateData
    {
        public UndoRedoInsertChildTaskStateData(List<WorkViewModel> addedChildWorks, WorkViewModel sourceParentWork)
        {
            AddedChildWorks = addedChildWorks;
            SourceParentWork = sourceParentWork;
        }

        public List<WorkViewModel> AddedChildWorks { get; }

        public WorkViewModel SourceParentWork { get; }
    }
}
