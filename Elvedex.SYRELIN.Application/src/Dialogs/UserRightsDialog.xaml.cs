/*
 * Shows and edits user rights arranged as a tree, with the view model as DataContext.
 * OnSelectionChanged copies the tree list's selection into the model's SelectedUserRights. When
 * the grid loads, the first right already in that list is found by a recursive search through the
 * hierarchy and becomes the only selected, current and visible row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Application.ViewModel.UserRights;
using Elvedex.SYRELIN.ErrorHandling;
using Telerik.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для UserRightsDialog.xaml
    /// </summary>
    public partial class UserRightsDialog
    {
        private UserRightsViewModel _userRightsViewModel;
        private int _selectedIndex;

        public UserRightsDialog(UserRightsViewModel userRightsViewModel, bool showReadDecomposeAccess)
        {
            InitializeComponent();
            _userRightsViewModel = userRightsViewModel;
            DataContext = userRightsViewModel;
            // The window opens at its minimum width.
            Width = MinWidth;
            ShowReadDecomposeAccess = showReadDecomposeAccess;
        }

        public bool ShowReadDecomposeAccess { get; private set; }

        private void SelectUserRight(IEnumerable<HierarchicalUserRight> userRights, HierarchicalUserRight selectedUserRight, RadTreeListView listView)
        {
            // Depth-first search matching by reference; a return inside a recursive call ends only
            // that level, and the caller keeps scanning its remaining siblings.
            foreach (var userRight in userRights)
            {
                if (userRight == selectedUserRight)
                {
                    // The list is cleared so the target ends up its sole entry: with [A, B]
                    // selected and A the target, setting SelectedItem raises OnSelectionChanged,
                    // which adds A back, giving [A].
                    _userRightsViewModel.SelectedUserRights.Clear();
                    listView.SelectedItem = userRight;
                    listView.CurrentItem = userRight;
                    listView.Focus();
                    listView.ScrollIntoView(userRight);

                    // If setting SelectedItem raised no selection change, the target is added here
                    // so the list still holds it.
                    if (!_userRightsViewModel.SelectedUserRights.Any())
                    { _userRightsViewModel.SelectedUserRights.Add(userRight); }

                    return;
                }
                else if (userRight.Childs.Count() > 0)
                {
                    SelectUserRight(userRight.Childs, selectedUserRight, listView);
                }
            }
        }

        private void OnSelectionChanged(object sender, Telerik.Windows.Controls.SelectionChangeEventArgs e)
        {
            try
            {
                // Changes raised when no view model is held are ignored.
                if (this._userRightsViewModel != null)
                {
                    foreach (var item in e.RemovedItems.OfType<HierarchicalUserRight>())
                        this._userRightsViewModel.SelectedUserRights.Remove(item);

                    foreach (var item in e.AddedItems.OfType<HierarchicalUserRight>())
                        this._userRightsViewModel.SelectedUserRights.Add(item);
                }
            }
            catch (Exception exception)
            {
                // Failures while updating the selection are shown in a message box and do not
                // leave the handler.
                Dialog.ShowMessage(exception);
            }
        }

        private void Part_DataGrid_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Runs only when something is already selected, and then only the first entry is
            // restored.
            if (_userRightsViewModel.SelectedUserRights.Count > 0)
            {
                SelectUserRight(_userRightsViewModel.HierarchicalUserRights, _userRightsViewModel.SelectedUserRights.FirstOrDefault(), (RadTreeListView)sender);
            }
        }
    }
}
