/*
 * Hosts the plan custom-fields editor. The constructor wraps the field collection, reserved names
 * and message service in a PlanCustomFieldsDialogViewModel, applies the read-only flag and binds
 * the view model as DataContext. The Save command can always execute and closes the dialog as
 * accepted. The caller reads the edits through ViewModel and must call Dispose to release the view
 * model.
 */
namespace Elvedex.SYRELIN.Application.Dialogs
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using Telerik.Windows.Controls;
    using ViewModel.CustomFields;
    using Elvedex.SYRELIN.CommonInterfaces;

    public partial class PlanCustomFieldsDialog : Window, IDisposable
    {
        private readonly bool _selectionMode;
        private readonly PlanCustomFieldsDialogViewModel _viewModel;

        public PlanCustomFieldsDialog(ObservableCollection<PlanCustomFieldViewModel> fields, IEnumerable<string> reservedNames, bool isReadOnly, IMessageBoxService messageBoxService)
        {
            _selectionMode = false;
            _viewModel = new PlanCustomFieldsDialogViewModel(fields, reservedNames, messageBoxService)
            {
                IsReadOnly = isReadOnly
            };
            InitializeComponent();
            DataContext = _viewModel;
            // _selectionMode is false at this point, so Save is shown and is the default button
            // that Enter triggers.
            SaveButton.Visibility = (!_selectionMode ? Visibility.Visible : Visibility.Collapsed);
            SaveButton.IsDefault = !_selectionMode;
        }

        public PlanCustomFieldsDialogViewModel ViewModel => _viewModel;

        #region Commands handlers

        private void OnSaveCommand(object sender, ExecutedRoutedEventArgs args)
        {
            DialogResult = true;
        }

        private void CanExecuteSaveCommand(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = true;
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            _viewModel.Dispose();
        }

        #endregion

        private void EditListClick(object sender, RoutedEventArgs e)
        {
            // Commits any edit still open in the grid, so values typed there reach the bound
            // fields.
            CustomFieldsGrid.CommitEdit();
        }
    }
}
