/*
 * Removes rights from the collection in place when the comparer matches them with an earlier
 * right, so each matching group keeps only its first member.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    public static class UserRightsCollectionExtension
    {
        /// <summary>
        /// Оставляет по одному праву на ресурс: первое в списке, остальные удаляются.
        /// </summary>
        public static void DistinctUserRights(this ObservableCollection<UserRight> userRights)
        {
            var comparer = new UserRightResourceComparer();
            var kept = new List<UserRight>();
            // Loops over a copy, because removing from the collection while enumerating it would
            // throw.
            foreach (UserRight userRight in userRights.ToList())
            {
                // kept holds earlier rights in their original order, so the first of two matching
                // rights stays.
                if (kept.Contains(userRight, comparer))
                {
                    // Each removal raises its own CollectionChanged event.
                    userRights.Remove(userRight);
                }
                else
                {
                    kept.Add(userRight);
                }
            }
        }
    }
}
