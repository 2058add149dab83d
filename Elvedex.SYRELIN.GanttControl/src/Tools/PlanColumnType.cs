/*
 * Lists the kinds of plan columns, each with a numeric value.
 */
using System;
using System.Windows;
using Elvedex.SYRELIN.GanttControl.Models;

namespace Elvedex.SYRELIN.GanttControl.Tools
{
    public enum PlanColumnType
    {
        /// <summary>
        /// None = 0 is also the value of an uninitialized PlanColumnType field.
        /// </summary>
        None = 0,

        Number = 1,
        WBS = 2,
        Icon = 3,
        
        Task = 4,
        BaseStartTime = 5,
        BaseEndTime = 6,

        Effort = 7,
        StartTime = 8,
        EndTime = 9,
        Duration = 10,
        Progress = 11,
        Iniciator = 12,
        Resource = 13,
        Cost = 14,
        Predsessors = 15,

        RealStartTime = 16,
        RealEndTime = 17,
        RealEffort = 18,
        RealCost = 19,
        
        Plan = 20,
        Priority = 21,
        CustomFields = 22,
        
        ManualCost = 23,
        
        /// <summary>
        /// From here on, members have no explicit value and count up from ManualCost = 23, so
        /// RealExpenditure is 24, Budget 25 and PlannedValue 26. Inserting a member above any of
        /// these shifts every later value.
        /// </summary>
        RealExpenditure,
        Budget,

        PlannedValue,
        
        RealManualCost,

        EarnedValue,

        CostVariance,

        CostPerformanceIndex,

        ScheduleVariance,

        SchedulePerformanceIndex,

        BaseExecCost,
        BaseExecCostUnit,
        BaseCost,
        BaseCostUnit,
        CostUnit,
        CalendarDurationUnit,
        ResourceCodes,
        Outline,
        BasePlanNumber,
        PlanNumber,
        TotalEffort,
        CumulativeEffort,
        EarnedStart,
        EarnedEnd,
        EarnedDuration,
        IR,
        IRDAsDuration,
        Float,
        InitiatorFullName,
        ResourceFullName,
        Status,
        SubStatus,
        InfoTask,
        Notification
    }
}
