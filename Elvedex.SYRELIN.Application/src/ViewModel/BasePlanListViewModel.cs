/*
 * Drives the base plan list of one plan: it exposes the plan's own BasePlans collection, adds new
 * entries, and acts on rows whose IsChecked is set. Update stamps each checked base plan with the
 * current time and user, then asks the plan to record its works' current dates under that base
 * plan's id. Delete removes the checked rows. SelectAllBasePlans reads and sets the check state of
 * every row, and Dispose releases the commands made by the factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class BasePlanListViewModel : BaseViewModel, IDisposable
    {
        private readonly ShortPlanViewModel _plan;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        public BasePlanListViewModel(ShortPlanViewModel plan)
        {
            _plan = plan;

            // Adding is always allowed; update and delete need at least one checked row.
            AddBasePlanCommand = _commandsFactory.CreateRelayCommand(x => AddBasePlan(), x => true);
            UpdateBasePlanCommand = _commandsFactory.CreateRelayCommand(x => UpdateBasePlan(), x => CanUpdateBasePlan());
            DeleteBasePlansCommand = _commandsFactory.CreateRelayCommand(x => DeleteBasePlans(), x => CanDeleteBasePlans()); 
        }

        public IEnumerable<BasePlanViewModel> BasePlans => _plan.BasePlans;

        public RelayCommand AddBasePlanCommand { get; private set; }

        public RelayCommand UpdateBasePlanCommand { get; private set; }

        public RelayCommand DeleteBasePlansCommand { get; private set; }

        public bool SelectAllBasePlans
        {
            // An empty list reports false, because All over no items would give true.
            get => _plan.BasePlans.Count > 0 && _plan.BasePlans.All(i => i.IsChecked);
            set
            {
                foreach (var item in _plan.BasePlans)
                {
                    item.IsChecked = value;
                }

                UpdateSelectAllBasePlans();
            }
        }

        public BasePlanViewModel SelectedItem { private get; set; }

        public void UpdateSelectAllBasePlans()
        {
            OnPropertyChanged(nameof(SelectAllBasePlans));
        }

        private void AddBasePlan()
        {
            var newBasePlan = new BasePlanViewModel
            {
                Name = Resources.NewBasePlan,
                Author = ResourceCache.CurrentUser
            };
            _plan.BasePlans.Add(newBasePlan);
        }

        private void UpdateBasePlan()
        {
            foreach (var plan in BasePlans.Where(plan => plan.IsChecked))
            {
                plan.ModificationTime = DateTime.Now;
                plan.Author = ResourceCache.CurrentUser;
                _plan.UpdateTasksBaselines(plan.Id);
            }
        }

        private void DeleteBasePlans()
        {
            // The index steps back after each removal so the item that slides into slot i is also
            // checked; for example, checked rows at 0 and 1 are both removed.
            for (int i = 0; i < _plan.BasePlans.Count; i++)
            {
                if (_plan.BasePlans[i].IsChecked)
                {
                    _plan.BasePlans.RemoveAt(i);
                    --i;
                }
            }
            
            // Only an emptied list refreshes the select-all box here, which then reads false.
            if(_plan.BasePlans.Count == 0)
            { 
                UpdateSelectAllBasePlans();
            }
        }

        private bool CanUpdateBasePlan()
        {
            return BasePlans.Any(plan => plan.IsChecked);
        }

        private bool CanDeleteBasePlans()
        {
            return BasePlans.Any(plan => plan.IsChecked);
        }
        
        #region Implementation of IDisposable
        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }
        #endregion
    }
}
