/*
 * Wraps one LINQ grouping of resource view models as a named group: the grouping key becomes Name,
 * and its members are put into a list as Resources.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.ResourcePlan;
using Elvedex.SYRELIN.Data.Interfaces;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class GroupViewModel : INamed
    {
        public GroupViewModel(IGrouping<string,ResourceViewModel> group)
        {
            Name = group.Key;
            Resources = group.ToList();

        }
        public string Name { get; private set; }

        public IList<ResourceViewModel> Resources { get; private set; }

    }
}
