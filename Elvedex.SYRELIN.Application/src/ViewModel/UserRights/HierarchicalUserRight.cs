/*
 * Builds an editable tree of access rights that mirrors a resource and its sub-resources, one node
 * per resource, each holding the strongest matching UserRight. The constructor recurses through
 * ObtainChilds, skipping removed resources and those that are the owner or the current user, and
 * each child takes its parent's level when it has none of its own. Setting AccessLevel pushes the
 * value down through SetAccessLevel, writes it into the underlying UserRight and raises change
 * notifications. IsFromParent marks levels that came from an ancestor rather than being set
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.Extensions;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;

namespace Elvedex.SYRELIN.Application.ViewModel.UserRights
{
    /// <summary>
    /// IsAttachedRight and IsNotDeletingRight read through UserRight, so they require a matching
    /// right to exist.
    /// </summary>
    [DebuggerDisplay("User={UserRight.User.Name};Acc={AccessLevel};ind={IsNotDeletingRight}")]
    public class HierarchicalUserRight : BaseViewModel
    {
        #region Fields

        private readonly Resource _resource = null;
        private readonly IList<HierarchicalUserRight> _childs = new List<HierarchicalUserRight>();
        private readonly UserRight _userRight;
        private readonly ResourceId? _ownerId;
        private AccessLevel? _accessLevel;
        private bool _isFromParent;

        #endregion

        #region Constructor

        public HierarchicalUserRight(Resource resource, IList<UserRight> allUserRights, ResourceId? ownerId)
        {
            if (resource == null)
                throw new ArgumentNullException(nameof(resource));
            if (allUserRights == null)
                throw new ArgumentNullException(nameof(allUserRights));
            _ownerId = ownerId;
            _resource = resource;
            // Picks the strongest right among those of the same employee as this resource; when
            // none matches, UserRight and AccessLevel stay null.
            _userRight = allUserRights.Where(right => ResourceCache.IsSameEmployee(right.UserId, resource.ResourceId))
                .MaxRights();
            _accessLevel = _userRight?.Access;
            // Children are built after this node's level is set, so a child's
            // SetAccessLevelFromParent can read it.
            ObtainChilds(allUserRights);
        }

        #endregion

        #region Properties

        public AccessLevel? AccessLevel
        {
            get { return _accessLevel; }

            set
            {
                // A direct edit counts as not inherited, and it also clears the attached flag on
                // an existing right.
                SetAccessLevel(value, false);

                if (UserRight != null)
                    IsAttachedRight = false;
            }
        }

        public bool IsAttachedRight
        {
            get { return UserRight.IsAttachedRight; }
            set
            {
                if (UserRight.IsAttachedRight != value)
                {
                    UserRight.IsAttachedRight = value;
                    OnPropertyChanged("IsAttachedRight");
                }
            }
        }

        public UserRight UserRight
        {
            get { return _userRight; }
        }

        public bool IsNotDeletingRight
        {
            get { return UserRight.IsNotDeletingRight; }
        }

        public string Name
        {
            get { return _resource.Name; }
        }

        public string Group
        {
            get { return _resource.Department; }
        }

        public string Position
        {
            get { return _resource.Description; }
        }

        public ResourceId UserId
        {
            get { return _resource.ResourceId; }
        }

        public IEnumerable<HierarchicalUserRight> Childs
        {
            get { return _childs; }
        }

        private HierarchicalUserRight Parent { get; set; }

        public bool IsFromParent
        {
            get { return _isFromParent; }
            set
            {
                if (_isFromParent != value)
                {
                    _isFromParent = value;
                    OnPropertyChanged("IsFromParent");
                }
            }
        }

        public bool IsUserRightCorrect
        {
            // Counts as correct only when the node has its own backing right whose level was not
            // inherited.
            get { return UserRight != null && !IsFromParent; }
        }

        #endregion

        #region Private Methods

        private void ObtainChilds(IList<UserRight> userRights)
        {
            if (_resource.HasChild)
            {
                foreach (var item in _resource.Resources)
                    if (!item.IsRemoved &&
                        !ResourceCache.IsSameEmployee(item.ResourceId, _ownerId) &&
                        !ResourceCache.IsSameEmployee(item.ResourceId, ResourceCache.CurrentUserId))
                    {
                        // Parent is assigned in the initializer, after the child's own subtree is
                        // built; the inherited level then reaches that subtree through
                        // SetAccessLevel's propagation.
                        var resourceViewModel = new HierarchicalUserRight(item, userRights, _ownerId) { Parent = this };
                        resourceViewModel.SetAccessLevelFromParent();
                        _childs.Add(resourceViewModel);
                    }
            }
        }

        #endregion

        #region Methods

        public void SetAccessLevel(AccessLevel? access, bool isFromParent)
        {
            _accessLevel = access;
            if (_userRight != null)
                _userRight.Access = access;
            // Descendants are updated recursively, skipping the current user's node.
            var childs = _childs.Where(right => !right.UserId.Equals(ResourceCache.CurrentUserId));
            if (childs.Any())
            {
                foreach (var child in childs)
                {
                    // Clearing the level resets a child with a non-deletable right to Read instead
                    // of clearing it; otherwise only children without a level follow the parent.
                    // Example: parent set to ReadWrite, a child with null becomes ReadWrite marked
                    // as inherited, a child already at Read stays Read.
                    if (!access.HasValue && child.UserRight != null && child.IsNotDeletingRight)
                    {
                        child.SetAccessLevel(Data.Models.AccessLevel.Read, false);
                    }
                    else if (child.AccessLevel == null)
                    {
                        child.SetAccessLevel(access, access.HasValue);
                    }
                }
            }
            // The flag and the notification are raised only after all children have been updated.
            IsFromParent = isFromParent;
            OnPropertyChanged(nameof(AccessLevel));
        }

        private void SetAccessLevelFromParent()
        {
            // Inherits only when this node has no level of its own and the parent has one.
            if (AccessLevel == null && Parent != null && Parent.AccessLevel != null)
            {
                SetAccessLevel(Parent.AccessLevel, true);
            }
        }

        #endregion
    }
}
