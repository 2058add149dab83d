/*
 * Captures plan settings for undo and redo: the plan's main data, an undo-direction flag, and, for
 * each work, its scheduling times, resources and initiator, keyed by GuidId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.UndoRedo
{
    public class PlanSettingsInfo
    {
        public PlanSettingsInfo(PlanMainData planMainData, IEnumerable<WorkViewModel> works, bool isUndoChanging)
        {
            this.PlanMainData = planMainData;
            this.IsUndoChanging = isUndoChanging;

            // ToList runs the projection at once, so the snapshot holds the values the works had
            // when it was built rather than reading them later.
            this.PlanSettingsWorkState = works.Select(
                    work =>
                        {
                            var w = new PlanSettingsWorkState();
                            w.GuidId = work.GuidId;
                            w.StartTime = work.StartTime;
                            w.PreferredStartTime = work.PreferredStartTime;
                            // Restoring duration is flagged only for parent works whose end time
                            // is blocked for correction.
                            w.NeedRestoreDuration = work.IsParent && work.IsEndTimeBlockedForCorrection;
                            w.Resources = work.Resources;
                            w.Iniciator = work.Iniciator;
                            return w;
                        })
                .ToList();
        }

        public List<PlanSettingsWorkState> PlanSettingsWorkState { get; private set; }
        public PlanMainData PlanMainData { get; private set; }
        public bool IsUndoChanging { get; private set; }
    }

    public class PlanSettingsWorkState
    {
        public Guid GuidId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime PreferredStartTime { get; set; }
        public bool NeedRestoreDuration { get; set; }
        public string Resources { get; set; }
        public Resource Iniciator { get; set; }
    }
}
