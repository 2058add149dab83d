using System;
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkTools
{
    /// <summary>
    /// Event data raised when works are deleted; a null list means the works selected in the Gantt.
    /// </summary>
    public class DeleteWorksEventArgs : EventArgs
    {
        public DeleteWorksEventArgs(List<WorkViewModel> worksForDeleting)
        {
            WorksForDeleting = worksForDeleting;
        }

        public List<WorkViewModel> WorksForDeleting { get; }
    }
}
