/*
 * Holds PlanInfoViewModel items keyed by their Id, with at most one entry per Id. Both filling
 * constructors skip any later item whose Id is already present, so the first one wins. The
 * data-model constructor first wraps each PlanInfo in a new view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Elvedex.SYRELIN.Application.ViewModel;

namespace Elvedex.SYRELIN.Application.Tools
{
    public class PlanInfoDictionary : KeyedCollection<string, PlanInfoViewModel>
    {
        public PlanInfoDictionary()
        {
        }

        public PlanInfoDictionary(IEnumerable<PlanInfoViewModel> planInfos)
        {
            InitFromPlanInfos(planInfos);
        }

        private void InitFromPlanInfos(IEnumerable<PlanInfoViewModel> planInfos)
        {
            foreach (PlanInfoViewModel planInfo in planInfos)
            {
                if (!Contains(planInfo.Id))
                {
                    Add(planInfo);
                }
            }
        }

        public PlanInfoDictionary(IEnumerable<Data.Models.PlanInfo> planInfos)
        {
            IEnumerable<PlanInfoViewModel> modelInfos = System.Linq.Enumerable.Select(planInfos, p => new PlanInfoViewModel(p));
            InitFromPlanInfos(modelInfos);
        }

        protected override string GetKeyForItem(PlanInfoViewModel item)
        {
            return item.Id;
        }

        /// <summary>
        /// Hides the base Contains(item), so the check is made by Id rather than by item equality;
        /// a different object with the same Id counts as present.
        /// </summary>
        public new bool Contains(PlanInfoViewModel item)
        {
            return Contains(GetKeyForItem(item));
        }
    }
}
