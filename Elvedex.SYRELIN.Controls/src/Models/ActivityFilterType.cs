namespace Elvedex.SYRELIN.Controls.Models
{
    /// <summary>
    /// State filter of the works in a plan grid and in the work list of the dashboard.
    /// </summary>
    public enum ActivityFilterType
    {
        None,
        Active,
        Milestone,
        Completed,
        Incompleted,
        Summary,

        /// <summary>
        /// The dashboard's name for None.
        /// </summary>
        No = None
    }
}
