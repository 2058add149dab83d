/*
 * Identifies plan attributes by explicit numbers from 0 to 19, with None as 0. Changing a number
 * changes which member any stored integer maps to.
 */
namespace Elvedex.SYRELIN.Data.Models.PlanAttributes
{
    public enum PlanAttributeType
    {
        None = 0,
        Name = 1,
        IsAutoCalculateTask = 2,
        ProjectId = 3,
        BaseStartTime = 4,
        BaseEndTime = 5,
        BaseDuration = 6,
        TasksStartTime = 7,
        TasksEndTime = 8,
        TasksDuration = 9,
        PlannedCost = 10,
        BaseEffort = 11,
        Priority = 12,
        IniciatorId = 13,
        ResponsibleId = 14,
        PlanState = 15,
        PreviousPlanState = 16,
        IsApproved = 17,
        IsDeleted = 18,
        IsDictionaryAdding = 19
    }
}
