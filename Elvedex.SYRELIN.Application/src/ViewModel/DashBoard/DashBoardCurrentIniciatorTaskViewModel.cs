using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    /// <summary>
    /// The not yet completed works of the period that the current user has initiated.
    /// </summary>
    public class DashBoardCurrentIniciatorTaskViewModel : DashBoardCurrentTaskViewModel
    {
        protected override bool BelongsToUser(WorkViewModel task, ResourceId userId)
        {
            return task.Model.InitiatorId == userId;
        }
    }
}
