namespace Elvedex.SYRELIN.Controls.Models
{
    /// <summary>
    /// Grouping of the works in the work list of the dashboard.
    /// </summary>
    public enum PlanGroupType
    {
        None,
        Initiator,
        Resource,
        Start,
        End,
        State,
        Project,
        PlanResponsible,

        /// <summary>
        /// The dashboard's name for Project (grouping by plan).
        /// </summary>
        Plan = Project,

        /// <summary>
        /// The dashboard's name for PlanResponsible.
        /// </summary>
        Responsible = PlanResponsible
    }
}
