/*
 * Backs an editor for the user rights of an owned item, optionally tied to a project.
 * UpdateUserRights wraps raw rights into UserRightViewModel items, and the assigned list, removal
 * and edit checks then filter them by owner, attachment and non-deletable flags. Removal clears
 * Access rather than deleting items, and property-change notifications refresh the assigned view
 * afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.UserRights
{
    public class UserRightsEditViewModel : BaseViewModel
    {
        private ProjectViewModel _project;

        public UserRightsEditViewModel()
        {
            SelectedUserRights = new List<UserRightViewModel>();
        }

        public ProjectViewModel Project
        {
            get { return _project; }
            set
            {
                _project = value;
                // Both derived flags depend on Project, so they are re-raised on every set.
                OnPropertyChanged(() => IsProjectSpecified);
                OnPropertyChanged(() => ShowImportUserRights);
            }
        }

        public bool IsNetwork
        {
            get { return false; } 
        }

        public bool IsProjectSpecified => Project != null && Project.Id != null;

        public bool ShowImportUserRights => Project != null && !IsNetwork;

        public bool IsEditingInWorkDictionary { get; set; }

        public ResourceId? OwnerId { get; set; }
        public bool CanBeModified { get; set; }

        public List<UserRightViewModel> SelectedUserRights { get; set; }
        public IEnumerable<UserRightViewModel> AssignedUserRights
        {
            get
            {
                if (UserRights != null)
                    return UserRights.Where(rights => rights.User?.IsRemoved == false
                                                    && rights.Access != null
                                                    && !(rights.Access == AccessLevel.Read
                                                        && rights.UserRight.IsNotDeletingRight));
                return new List<UserRightViewModel>();
            }
        }

        public IEnumerable<UserRightViewModel> UserRights { get; set; }

        public void UpdateUserRights(List<UserRight> userRights)
        {
            // Select is deferred, so each enumeration of UserRights creates new wrappers over the
            // same rights.
            UserRights = userRights.Select(right => new UserRightViewModel(right));
            OnPropertyChanged(() => UserRights);
            OnPropertyChanged(() => AssignedUserRights);
        }

        public void RemoveSelectedUserRights()
        {
            if (SelectedUserRights != null)
            {
                RemoveUserRights(SelectedUserRights);
                SelectedUserRights.Clear();
            }
        }

        public void RemoveUserRights(IEnumerable<UserRightViewModel> userRights)
        {
            foreach (var item in userRights)
                if (!OwnerId.HasValue || !IsCreatedBy(item.UserRight.UserId))
                {
                    item.Access = null;
                }

            OnPropertyChanged(() => AssignedUserRights);
        }

        public bool CanRemoveSelectedUserRights()
        {
            if (SelectedUserRights == null || !SelectedUserRights.Any())
                return false;
            // Without an owner any non-empty selection is removable; otherwise every selected
            // right must pass CanRemoveUserRights.
            return !OwnerId.HasValue || CanRemoveUserRights(SelectedUserRights);
        }

        public bool CanRemoveUserRights(IEnumerable<UserRightViewModel> userRights)
        {
            if (!CanEditUserRights())
                return false;
            // Every right must belong to someone other than the owner and be neither attached nor
            // non-deletable. With no owner IsCreatedBy is true for everyone, so any non-empty
            // input fails here, which is why CanRemoveSelectedUserRights checks OwnerId first.
            return userRights.All(rightViewModel => !IsCreatedBy(rightViewModel.UserRight.UserId) && 
                                    !rightViewModel.UserRight.IsAttachedRight && !rightViewModel.UserRight.IsNotDeletingRight);
        }

        public bool CanEditUserRights()
        { 
            var canModify = CanBeModified;
            // With no owner, IsCreatedByCurrentUser is true, so editing is always allowed.
            return IsCreatedByCurrentUser() || canModify;
        }

        public bool CanImportUserRights()
        {
            return CanEditUserRights() && Project != null && Project.Id.HasValue;
        }

        public bool IsCreatedByCurrentUser()
        {
            return IsCreatedBy(ResourceCache.CurrentUserId);
        }

        public bool IsCreatedBy(ResourceId userId)
        {
            // A null OwnerId makes every user count as the creator.
            return OwnerId == null || ResourceCache.IsSameEmployee(OwnerId.Value, userId);
        }

        public void OnLoaded()
        {
            OnPropertyChanged(() => AssignedUserRights);
        }
    }
}
