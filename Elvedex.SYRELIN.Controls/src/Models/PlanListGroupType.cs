namespace Elvedex.SYRELIN.Controls.Models
{
    /// <summary>
    /// Grouping of the plan list. Stored as int in PlanListSettings.GroupedType, where 0 (Unknown)
    /// means no grouping.
    /// </summary>
    public enum PlanListGroupType
    {
        Unknown,
        ProjectStructure,
        Creator,
        Responsible,
        AgreedStart,
        AgreedFinal,
        State,

        /// <summary>
        /// The group sorter's names for ProjectStructure, Creator, AgreedStart and AgreedFinal.
        /// </summary>
        Project = ProjectStructure,
        Author = Creator,
        ActualStartDateTime = AgreedStart,
        ActualEndDateTime = AgreedFinal
    }
}
