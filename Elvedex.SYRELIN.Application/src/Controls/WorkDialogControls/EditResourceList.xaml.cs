/*
 * Code-behind for a control that edits a resource and participant list bound to a
 * ChatParticipantsViewModel. Check events are passed to that view model, and a Backspace press is
 * stopped when there is no search text to delete. Save and Cancel do the same thing: both only
 * call the host-supplied HideAddingResources callback, so no data is committed here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Elvedex.SYRELIN.Application.ViewModel.Chat;
using Key = System.Windows.Input.Key;

namespace Elvedex.SYRELIN.Application.Controls.WorkDialogControls {
    /// <summary>
    ///     Interaction logic for EditResourceList.xaml
    /// </summary>
    public partial class EditResourceList : UserControl {
        public EditResourceList() {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if DataContext is some other type and gives null when DataContext is
        /// unset, which the handlers guard against with ?.
        /// </summary>
        public ChatParticipantsViewModel Participant => (ChatParticipantsViewModel)DataContext;

        /// <summary>
        /// Set by the host control; while it is null, Save and Cancel do nothing.
        /// </summary>
        public Action HideAddingResources;

        private void SelectAllUsers_OnCheck(object sender, RoutedEventArgs e) {
            Participant?.UpdateSelectedUsers();
            Participant?.UpdateSelectedUserCollection();
        }

        private void SaveParticipants_OnClick(object sender, RoutedEventArgs e) {
            HideAddingResources?.Invoke();
        }

        private void CancelParticipants_OnClick(object sender, RoutedEventArgs e) {
            HideAddingResources?.Invoke();
        }

        private void ResourceTree_OnLoaded(object sender, RoutedEventArgs e) {
            // Runs once the tree is loaded, so every hierarchy level starts expanded.
            ResourceTree.ExpandAllHierarchyItems();
        }

        private void UserAutoCompleteBox_OnPreviewKeyDown(object sender, KeyEventArgs e) {
            var autoCompleteBox = (Telerik.Windows.Controls.RadAutoCompleteBox)sender;

            // Backspace with an empty search text is marked handled, so the key goes no further
            // when there is nothing to delete.
            if (e.Key == Key.Back && string.IsNullOrEmpty(autoCompleteBox.SearchText)) {
                e.Handled = true;
            }
        }
    }
}
