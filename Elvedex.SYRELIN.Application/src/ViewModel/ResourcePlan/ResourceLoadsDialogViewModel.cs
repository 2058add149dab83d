/*
 * Drives the all-resources load view behind a toggle. Setting ShowAllResourcesLoads runs
 * SetShowAllResourcesLoadsAsync with a cancellation token. Turning it on builds a
 * ResourcesLoadViewModel for the first actual plan and the allowed resources while the calculating
 * flag is raised. Turning it off disposes the model and drops it. Each change of ResourceModel
 * fires ResourceModelChanged and then a property change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Async;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.ResourcePlan
{
    public class ResourceLoadsDialogViewModel: BaseViewModel
    {
        private ResourcesLoadViewModel _resourceModel;
        private bool _resourcesLoadsIsCalculating;

        public CancellableLongUpdatingValue<bool> ShowAllResourcesLoads { get; }

        public ResourceLoadsDialogViewModel()
        {
            ShowAllResourcesLoads = new CancellableLongUpdatingValue<bool>(SetShowAllResourcesLoadsAsync);
        }

        private async Task SetShowAllResourcesLoadsAsync(bool newValue, IValueSetter<bool> setter, CancellationToken token)
        {
            // The new value is shown at once. The finally block restores the old value only when
            // the token was cancelled, and it clears the calculating flag in every case.
            setter.SetValueAndNotify(newValue);
            if (newValue)
            {
                ResourcesLoadsIsCalculating = true;
                try
                {
                    await OnShowAllResourcesLoadsAsync(token);
                }
                finally
                {
                    if (token.IsCancellationRequested)
                        setter.SetValueAndNotify(setter.GetOldvalue());
                    ResourcesLoadsIsCalculating = false;
                }
            }
            else
            {
                OnHideAllResourcesLoads();
            }

        }

        private void OnHideAllResourcesLoads()
        {
            ResourceModel?.Dispose();
            ResourceModel = null;
        }

        private async Task OnShowAllResourcesLoadsAsync(CancellationToken token)
        {
            await RefreshResourceLoadViewModelAsync(token);
        }

        private async Task RefreshResourceLoadViewModelAsync(CancellationToken token)
        {
            // FirstOrDefault gives null when there are no actual plans, and that null is passed on
            // as is.
            ResourceModel = await ResourcesLoadViewModel.CreateAsync(PlanListViewModel.ActualPlans.FirstOrDefault(), ResourceCache.AllowedResourcesTree, NavigationManager.Instance.Services, token);
        }

        public bool ResourcesLoadsIsCalculating
        {
            get => _resourcesLoadsIsCalculating;
            set
            {
                _resourcesLoadsIsCalculating = value;
                // Clearing the flag also resets any overriding mouse cursor to the default.
                if (!_resourcesLoadsIsCalculating)
                {
                    System.Windows.Input.Mouse.OverrideCursor = null;
                }
                OnPropertyChanged("ResourcesLoadsIsCalculating");
            }
        }

        public List<Resource> FilteredResources => ResourceCache.AllowedResourcesTree;

        /// <summary>
        /// Public delegate field, invoked before the property change is raised.
        /// </summary>
        public Action ResourceModelChanged;

        public ResourcesLoadViewModel ResourceModel
        {
            get => _resourceModel;
            private set
            {
                _resourceModel = value;
                ResourceModelChanged?.Invoke();
                OnPropertyChanged(() => ResourceModel);
            }
        }
    }
}
