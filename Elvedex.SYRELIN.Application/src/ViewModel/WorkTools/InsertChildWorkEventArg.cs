/*
 * Carries the parent work, the work inserted under it, and whether the inserted work should become
 * selected. All three are fixed at construction.
 */
namespace Elvedex.SYRELIN.Application.ViewModel.WorkTools
{
    public class InsertChildWorkEventArg
    {
        /// <summary>
        /// SelectInsertedWork defaults to false, so callers must opt in to moving the selection.
        /// </summary>
        public InsertChildWorkEventArg(WorkViewModel parentWork, WorkViewModel insertedWork, bool selectInsertedWork = false)
        {
            ParentWork = parentWork;
            InsertedWork = insertedWork;
            SelectInsertedWork = selectInsertedWork;
        }

        /// <summary>
        /// Родительская работа.
        /// </summary>
        public WorkViewModel ParentWork { get; }

        /// <summary>
        /// Вставленная работа.
        /// </summary>
        public WorkViewModel InsertedWork { get; }

        public bool SelectInsertedWork { get; }
    }
}
