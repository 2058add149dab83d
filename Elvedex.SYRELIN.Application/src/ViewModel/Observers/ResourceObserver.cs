/*
 * Keeps a work view model's Resource in step with assignment changes: when one is added, the
 * resource is looked up by id in the shared list and its model copied in; otherwise the Resource
 * is cleared.
 */
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using System.Collections.Generic;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.Observers
{
    public class ResourceObserver : IResourceObserver
    {
        /// <summary>
        /// This is the caller's own list, so resources added to it later are found too.
        /// </summary>
        private readonly List<ResourceViewModel> _resources;
        public ResourceObserver(List<ResourceViewModel> resources)
        {
            _resources = resources;
        }
        public void Observe(WorkViewModel w, bool added, ResourceId i, decimal use)
        {
            if (added)
            {
                var resource = _resources.FindResource(i);
                w.Resource = resource.Resource;
            }
            else
            {
                w.Resource = null;
            }
        }
    }
}
