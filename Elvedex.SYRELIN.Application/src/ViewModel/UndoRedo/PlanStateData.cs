/*
 * Holds plain state records used by undo and redo: per-work scheduling values keyed by GuidId, a
 * sub-plan change with its transaction, work and deleted work containers, and a pairing of a child
 * work with its summary work.
 */
using System;
using System.Collections.Generic;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.UndoRedo
{
    public class CorrectWorkDataState
    {
        public Guid GuidId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime PreferredStartTime { get; set; }

        public TimeSpan RequiredEffort { get; set; }

        public TimeSpan Duration { get; set; }

        public string PredecessorIndices { get; set; }
    }

    /// <summary>
    /// As a struct, this is copied on assignment, but the copies share the same
    /// DeletedWorkContainers list.
    /// </summary>
    public struct UndoRedoSubPlanDataState
    {
        public string Transaction { get; set; }

        public Guid GuidId { get; set; }

        public string SubPlanId { get; set; }

        public WorkViewModel Work { get; set; }

        public List<DeletedWorkContainer> DeletedWorkContainers { get; set; }
    }

    public struct UndoSummaryTaskDataState
    {
        public string ChildWorkGuidId { get; set; }

        public WorkViewModel SummaryWork { get; set; }
    }
}
