/*
 * Wraps a resource for a tree with check marks, building child wrappers recursively from the
 * resource's own Resources list.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.Chat
{
    /// <summary>
    /// A resource of the participants tree with a check mark; a group holds its child resources.
    /// </summary>
    public class SelectedUserViewModel : BaseViewModel
    {
        private bool _isSelected;

        public SelectedUserViewModel(Resource model)
        {
            Model = model;
            // A null child list gives an empty list, so leaves need no null checks; the recursion
            // goes as deep as the resource tree.
            Resources = model.Resources?.Select(resource => new SelectedUserViewModel(resource)).ToList()
                        ?? new List<SelectedUserViewModel>();
        }

        public Resource Model { get; }

        public List<SelectedUserViewModel> Resources { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Setting the same value raises no change notification.
                if (_isSelected == value)
                {
                    return;
                }

                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }
    }
}
