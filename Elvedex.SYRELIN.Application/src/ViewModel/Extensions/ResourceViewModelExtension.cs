/*
 * Flattens and searches trees of resource view models, where each node may hold child nodes in
 * ResourceViewModels. Both methods recurse into children: flattening is depth-first pre-order,
 * while the search checks a whole level before descending.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.Extensions
{
    public static class ResourceViewModelExtension
    {
        /// <summary>
        /// Appends each node before its children, so a parent always precedes its descendants in
        /// distResources; a null child list ends that branch.
        /// </summary>
        public static void ResourcesTreeToList(this IEnumerable<ResourceViewModel> sourceResources, List<ResourceViewModel> distResources)
        {
            foreach (var res in sourceResources)
            {
                distResources.Add(res);
                if (res.ResourceViewModels != null)
                    ResourcesTreeToList(res.ResourceViewModels, distResources);
            }
        }
        public static ResourceViewModel FindResource(this IEnumerable<ResourceViewModel> resources, ResourceId resourceId)
        {
            // The sequence is enumerated twice, once to match this level and once to recurse into
            // children, so it is materialized first unless it is already a list.
            var allRes = resources as IList<ResourceViewModel> ?? resources.ToList();
            var curr = allRes.FirstOrDefault(res => res.Resource.ResourceId.Equals(resourceId));
            if (curr != null) return curr;
            foreach (var res in allRes)
            {
                if (res.ResourceViewModels != null)
                {
                    curr = FindResource(res.ResourceViewModels, resourceId);
                    if (curr != null) return curr;
                }
            }
            return null;
        }
    }
}
