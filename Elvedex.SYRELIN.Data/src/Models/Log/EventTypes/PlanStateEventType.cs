/*
 * Records a plan moving from one state to another as a pair of PlanStateType values with the
 * plan's Guid, serialized to JSON by Newtonsoft.Json with EventType left out. DetermPlanStateType
 * converts a PlanState into the PlanStateType stored here.
 */
using System;
using Newtonsoft.Json;

namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    public class PlanStateEventType : IEventType
    {
        /// <summary>
        /// Maps Planned to IsPlanning, Booked to IsBooked, Started to IsRunning, Finished to
        /// IsCompleted and Archived to IsArchived; any other value also falls back to IsPlanning.
        /// </summary>
        public static PlanStateType DetermPlanStateType(PlanState planState)
        {
            switch (planState)
            {
                case PlanState.Planned:
                    return PlanStateType.IsPlanning;
                case PlanState.Booked:
                    return PlanStateType.IsBooked;
                case PlanState.Started:
                    return PlanStateType.IsRunning;
                case PlanState.Finished:
                    return PlanStateType.IsCompleted;
                case PlanState.Archived:
                    return PlanStateType.IsArchived;
                default:
                    return PlanStateType.IsPlanning;
            }
        }

        public Guid PlanId { get; set; }
        public PlanStateType InitialPlanState { get; set; }
        public PlanStateType NewPlanState { get; set; }

        [JsonIgnore]
        public EventType EventType => EventType.PlanState;

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
