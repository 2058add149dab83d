/*
 * Holds a dialog's observable collection of user rights together with whether it may be edited.
 */
using System.Collections.ObjectModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.UserRights
{
    class UserRightsDialogViewModel
    {
        public ObservableCollection<UserRight> UserRights { get; set; }
        public bool IsEditable { get; set; }
    }
}
