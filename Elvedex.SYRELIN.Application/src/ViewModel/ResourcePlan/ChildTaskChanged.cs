/*
 * Carries the new and old versions of a work item whose timing changed; ResourceViewModel raises
 * it after it has moved that work's load from the old days to the new ones.
 */
using System;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class ChildTaskChanged : EventArgs
    {
        #region Properties

        public ResourceWorkViewModel NewWork { get; set; }

        public ResourceWorkViewModel OldWork { get; set; }

        #endregion

        #region Public methods

        public ChildTaskChanged(ResourceWorkViewModel newWork, ResourceWorkViewModel oldWork)
        {
            NewWork = newWork;
            OldWork = oldWork;
        }
        #endregion
    }
}
