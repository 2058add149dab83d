namespace Elvedex.SYRELIN.Controls.Models
{
    /// <summary>
    /// What an ActivitysHeaderPopup was opened for, set by the constructor that made it.
    /// </summary>
    public enum ActivitysHeaderPopupType
    {
        PlanActivityName,
        PlanActivityResource,
        DashBoardActivityName
    }
}
