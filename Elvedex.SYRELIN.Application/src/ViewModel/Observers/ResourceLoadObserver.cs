/*
 * Keeps, for each resource in a pool, a list of task entries that follows works as they are
 * assigned to or unassigned from that resource. The constructor wraps every pooled resource in a
 * view model once. Observe adds an entry tagged with the current plan's project name, or removes
 * the entry whose id matches the work. Calls naming a resource outside the pool do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Application.ViewModel.WorkTools;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.Observers
{
    public class ResourceLoadObserver : IResourceObserver
    {
        private readonly List<ResourceViewModel> _resources;

        public ResourceLoadObserver(Plan plan, IEnumerable<Resource> resourcesPool)
        {
            Plan = plan;
            // The pool is enumerated once here, so resources added to it later are never tracked.
            _resources = resourcesPool.Select(r => new ResourceViewModel(r)).ToList();
        }

        public Plan Plan { get; set; }

        public List<ResourceViewModel> Resources => _resources;

        public void Observe(WorkViewModel w, bool added, ResourceId i, decimal use)
        {
            ResourceViewModel res = _resources.FindResource(i);

            if (res == null)
            {
                return;
            }

            if (added)
            {
                // Plan is read at call time, so replacing the Plan property affects only entries
                // added afterwards.
                res.Tasks.Add(new ResourceWorkViewModel(w, w.Calendare) { ResourceUse = use, Plan = Plan.ProjectName });
            }
            else
            {
                // Only the first entry with the work's id is removed; if the same work was added
                // twice, one entry remains.
                ResourceWorkViewModel resTask = res.Tasks.FirstOrDefault(t => t.ID == w.GuidId);
                if (resTask != null)
                {
                    res.Tasks.Remove(resTask);
                }
            }
        }

        public void RemoveOldSummaryTask(WorkViewModel w, ResourceId i, decimal use)
        {
            ResourceViewModel res = _resources.FindResource(i);

            if (res == null)
            {
                return;
            }

            var resTask = res.Tasks.FirstOrDefault(t => t.ID == w.GuidId);
            if (resTask == null)
            {
                return;
            }

            // The flag is set on the entry being dropped, so any code still holding that entry
            // sees it marked.
            resTask.IsNewParentTask = true;
            res.Tasks.Remove(resTask);
        }

        public ResourceViewModel GetResourceById(ResourceId id)
        {
            return _resources.FindResource(id);
        }
    }
}
