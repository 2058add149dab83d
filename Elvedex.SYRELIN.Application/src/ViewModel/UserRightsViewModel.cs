/*
 * Builds the editing state for a set of access rights across a resource tree. The constructor
 * keeps the owner's and current user's rights aside, builds one HierarchicalUserRight tree per
 * remaining resource, and preselects an item. The selection drives the Access and Is…Enabled
 * properties, and every change to it raises their notifications. GetCorrectUserRights then
 * rebuilds a flat list: the owner and current user first, then each right in the tree that reports
 * itself correct.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class UserRightsViewModel : BaseViewModel
    {
        private readonly UserRight _ownerUserRight;
        private readonly UserRight _currentUserRight;

        public UserRightsViewModel(List<UserRight> userRights, ResourceId? ownerId, ResourceId? selectedResourceId = null)
        {
            var currentUserId = ResourceCache.CurrentUserId;
            // The owner and the current user are left out of the editable tree; their rights are
            // held in the two fields and added back by AddOwnerAndCurrentUserRights.
            var users = ResourceCache.AllowedResourcesTree.Where(res => !ResourceCache.IsSameEmployee(res.ResourceId, ownerId)
                                                                                && !ResourceCache.IsSameEmployee(res.ResourceId, currentUserId));
            _ownerUserRight = userRights.Where(right => ResourceCache.IsSameEmployee(right.UserId, ownerId)).MaxRights();
            _currentUserRight = userRights.Where(right => ResourceCache.IsSameEmployee(right.UserId, currentUserId)).MaxRights();
            HierarchicalUserRights = new ObservableCollection<HierarchicalUserRight>();
            var userList = userRights ?? userRights.ToList();
            SelectedUserRights = new ObservableCollection<HierarchicalUserRight>();
            // Subscribed before SelectRight runs, so the preselection already raises the property
            // notifications.
            SelectedUserRights.CollectionChanged += (sender, args) => UpdateSelectedUserRights();
            foreach (var user in users)
            {
                HierarchicalUserRights.Add(new HierarchicalUserRight(user, userList, ownerId));
            }

            SelectRight(HierarchicalUserRights, selectedResourceId);
            // Called once more so the bindings refresh even when nothing was selected.
            UpdateSelectedUserRights();
        }

        /// <summary>
        /// With no id, only the first top-level item is selected. With an id, the tree is searched
        /// depth first; a level stops looping after its own match, but a match found inside a
        /// child's subtree does not stop the parent level's loop.
        /// </summary>
        private void SelectRight(IEnumerable<HierarchicalUserRight> userRights, ResourceId? selectedResourceId)
        {
            if (!selectedResourceId.HasValue)
            {
                var firstRight = userRights.FirstOrDefault();
                if (firstRight != null)
                {
                    SelectedUserRights.Add(firstRight);
                }
                return;
            }

            foreach (var right in userRights)
            {
                var userId = right.UserRight.User.ResourceId;
                if (userId == selectedResourceId)
                {
                    SelectedUserRights.Add(right);
                    break;
                }
                if (right.Childs.Any())
                {
                    SelectRight(right.Childs, selectedResourceId);
                }
            }
        }

        private void UpdateSelectedUserRights()
        {
            OnPropertyChanged("Access");
            OnPropertyChanged("IsAccessNotAssigned");
            OnPropertyChanged("IsDenyAccessEnabled");
            OnPropertyChanged("IsReadAccessEnabled");
            OnPropertyChanged("IsReadDecomposeAccessEnabled");
            OnPropertyChanged("IsReadWriteAccessEnabled");
            OnPropertyChanged("IsNullAccessEnabled");
        }

        public ObservableCollection<HierarchicalUserRight> HierarchicalUserRights { get; private set; }
        public ObservableCollection<HierarchicalUserRight> SelectedUserRights { get; private set; }

        /// <summary>
        /// Setting it to anything, true or false, clears the access of every selected item.
        /// </summary>
        public bool IsAccessNotAssigned
        {
            get { return !Access.HasValue; }
            set { Access = null; }
        }
        /// <summary>
        /// Returns the level shared by all selected items, or null when they differ or nothing is
        /// selected. Example: Read and Read gives Read; Read and Deny gives null, so
        /// IsAccessNotAssigned then reads true.
        /// </summary>
        public AccessLevel? Access
        {
            get
            {
                if (SelectedUserRights.Any())
                {
                    var firstUserRight = SelectedUserRights.First();
                    if (SelectedUserRights.All(userRight => userRight.AccessLevel == firstUserRight.AccessLevel))
                    {
                        return firstUserRight.AccessLevel;
                    }
                }
                return null;
            }
            set
            {
                if (SelectedUserRights.Any())
                {
                    foreach (var userRight in SelectedUserRights)
                    {
                        userRight.AccessLevel = value;
                    }
                    OnPropertyChanged(() => Access);
                    OnPropertyChanged(() => IsAccessNotAssigned);
                }
            }
        }
        public bool IsDenyAccessEnabled => IsAccessEnabled(AccessLevel.Deny);
        public bool IsReadAccessEnabled => IsAccessEnabled(AccessLevel.Read);
        public bool IsReadDecomposeAccessEnabled => IsAccessEnabled(AccessLevel.ReadDecompose);
        public bool IsReadWriteAccessEnabled => IsAccessEnabled(AccessLevel.ReadWrite);
        /// <summary>
        /// True only when something is selected and no selected item is inherited from a parent,
        /// attached, or marked as not deleting.
        /// </summary>
        public bool IsNullAccessEnabled
        {
            get
            {
                if (SelectedUserRights.Count > 0)
                {
                    return SelectedUserRights.All(x => !x.IsFromParent && !x.IsAttachedRight && !x.IsNotDeletingRight);
                }

                return false;
            }
        }

        /// <summary>
        /// The lowest MaxAccess among the selected items must reach the requested level, compared
        /// in the enum's numeric order. Example: with maxima ReadWrite and Read the minimum is
        /// Read, so Read is enabled and ReadWrite is not. Returns false when nothing is selected.
        /// </summary>
        private bool IsAccessEnabled(AccessLevel access)
        {
            if (SelectedUserRights.Any())
            {
                return SelectedUserRights.Min(x => x.UserRight.MaxAccess) >= access;
            }

            return false;
        }

        public List<UserRight> GetCorrectUserRights()
        {
            var rights = new List<UserRight>();
            this.AddOwnerAndCurrentUserRights(rights);
            // Only top-level items that are correct are taken, and only their subtrees are walked.
            foreach (var userRight in HierarchicalUserRights.Where(hr => hr.IsUserRightCorrect))
            {
                rights.Add(userRight.UserRight);
                GetChildsRight(rights, userRight);
            }
            return rights;
        }
        
        /// <summary>
        /// Visits every child and recurses into each one whether or not it is correct. When a child
        /// is correct, its siblings that are inherited from the parent and marked as not deleting
        /// have their Access set to null on the shared UserRight object and are appended as well.
        /// </summary>
        private static void GetChildsRight(ICollection<UserRight> userRights, HierarchicalUserRight hierarchicalRight)
        {
            foreach (var child in hierarchicalRight.Childs)
            {
                if (child.IsUserRightCorrect)
                {
                    userRights.Add(child.UserRight);
                    foreach (UserRight right in hierarchicalRight.Childs.Where(sibling => sibling.IsNotDeletingRight && sibling.IsFromParent && sibling.UserRight != null)
                                                                        .Select(sibling => sibling.UserRight))
                    {
                        right.Access = null;
                        userRights.Add(right);
                    }
                }
                GetChildsRight(userRights, child);
            }
        }

        private void AddOwnerAndCurrentUserRights(ICollection<UserRight> userRights)
        {
            if (_ownerUserRight != null)
            {
                userRights.Add(_ownerUserRight);
            }

            // The current user's right is added only when it is not equal to the owner's, so a
            // user who is both appears once.
            if (_currentUserRight != null && (_ownerUserRight == null || !_ownerUserRight.Equals(_currentUserRight)))
            {
                userRights.Add(_currentUserRight);
            }
        }
    }
}
