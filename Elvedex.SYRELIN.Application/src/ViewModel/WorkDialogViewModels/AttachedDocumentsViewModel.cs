/*
 * Backs a dialog listing the documents attached to a work. It builds a collection that starts with
 * a generated entry for the parent project, when there is one, followed by the work's own
 * attachments. Commands add documents or files through the attach service, delete the selected
 * item, or navigate to it. The project entry can never be deleted and is filtered out when
 * SaveAttachedDocument writes the list back. Dispose releases every command created through the
 * shared factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Common.Collections;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.WorkDialogViewModels
{
    public class AttachedDocumentsViewModel : BaseViewModel, IDisposable
    {

        private readonly IObjectNavigationService _navigationService;
        private readonly IAttachDocumentService _attachDocumentService;
        private readonly WorkViewModel _work;
        /// <summary>
        /// Every command below comes from this factory so that Dispose can release them all
        /// together.
        /// </summary>
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();

        public AttachedDocumentsViewModel(WorkViewModel work, IAttachDocumentService attachDocumentService, IObjectNavigationService navigationService)
        {
            _work = work;
            _attachDocumentService = attachDocumentService;
            _navigationService = navigationService;

            // The collection is filled before the commands are created, since their can-execute
            // checks read it.
            InitializeAttachedDocuments();

            // Both add commands stay enabled only while the work is not read-only.
            AddDocumentCommand = _commandsFactory.CreateRelayCommand(OnExecuteAddDocument, () => IsEditableApproveNoMatter);
            AddDocumentCommandItem = new CommandViewModel(AddDocumentCommand, Resources.AddDocuments);
            AddFilesCommandItem = new CommandViewModel(_commandsFactory.CreateRelayCommand(par => OnExecuteAddFiles(), par => IsEditableApproveNoMatter), Resources.AddFiles);
            DeleteDocumentCommand = _commandsFactory.CreateRelayCommand(par => OnExecuteDeleteCommand(), par => CanExecuteDeleteCommand());
            GoToAttachedDocument = _commandsFactory.CreateRelayCommand(par => OnExecuteGoToAttachedCommand(), par => CanExecuteGoToAttachedCommand());
        }

        /// <summary>
        /// Stays null when the work has no parent project; delete and save compare items against it
        /// by reference.
        /// </summary>
        private AttachedDocument _parentProjectDocument;

        public void InitializeAttachedDocuments()
        {
            // Each call starts a fresh collection, so items added but not yet saved are discarded.
            AttachedDocuments = new UniqueObservableCollection<AttachedDocument>();

            if (_work.ParentProjectId != null)
            {
                _parentProjectDocument = new AttachedDocument()
                {
                    Id = _work.ParentProjectId.Value,
                    Name = _work.ParentPlan.ProjectShowabeName,
                    Type = Resources.ProjectHeader
                };
                AttachedDocuments.Add(_parentProjectDocument);
            }

            // With no attachments on the work, the list holds only the project entry, if any.
            if (_work.AttachedDocuments == null) return;

            foreach (var attachedDocument in _work.AttachedDocuments)
            {
                AttachedDocuments.Add(attachedDocument);
            }
        }

        public UniqueObservableCollection<AttachedDocument> AttachedDocuments { get; set; }

        public AttachedDocument SelectedAttachDocument { get; set; }

        public bool IsEditableApproveNoMatter => !_work.IsReadOnlyApproveNoMatter;

        public RelayCommand AddDocumentCommand { get; }

        public CommandViewModel AddDocumentCommandItem { get; }

        public CommandViewModel AddFilesCommandItem { get; }

        public RelayCommand DeleteDocumentCommand { get; }

        public RelayCommand GoToAttachedDocument { get; }

        private void OnExecuteAddDocument()
        {
            var newAttachedDocuments = _attachDocumentService.GetDocumentsDialog();
            // A null or empty dialog result leaves the collection unchanged.
            if (newAttachedDocuments == null || newAttachedDocuments.Count == 0) return;
            foreach (var attachedDocument in newAttachedDocuments)
            {
                AttachedDocuments.Add(attachedDocument);
            }
        }

        private void OnExecuteAddFiles()
        {
            // Without a parent project, an empty Guid is passed as the project id.
            var newAttachedDocuments = _attachDocumentService.GetFilesDialog(_parentProjectDocument?.Id.Value ?? new Guid());
            if (newAttachedDocuments == null || newAttachedDocuments.Count == 0) return;
            foreach (var attachedDocument in newAttachedDocuments)
            {
                AttachedDocuments.Add(attachedDocument);
            }
        }

        private bool CanExecuteDeleteCommand()
        {
            // Excluding the project entry here is what keeps it undeletable from the dialog.
            return IsEditableApproveNoMatter && AttachedDocuments.Count > 0 && SelectedAttachDocument != null && SelectedAttachDocument != _parentProjectDocument;
        }

        private void OnExecuteDeleteCommand()
        {
            // Repeats the can-execute guard in case the command is run without that check.
            if (SelectedAttachDocument == _parentProjectDocument)
            {
                return;
            }
            
            var idx = AttachedDocuments.IndexOf(SelectedAttachDocument);

            AttachedDocuments.Remove(SelectedAttachDocument);
            
            // The selection moves to the item that slid into the removed slot, or to the new last
            // item. With three items, removing index 2 leaves a count of 2, equal to idx, so the
            // last item is selected; removing index 0 selects the former second item. Removing the
            // only item selects null.
            SelectedAttachDocument = AttachedDocuments.Count == idx ? AttachedDocuments.LastOrDefault() : AttachedDocuments.ElementAt(idx);

            // The property has a plain auto setter, so the change notification is raised by hand.
            OnPropertyChanged(() => SelectedAttachDocument);
        }

        public bool CanExecuteGoToAttachedCommand()
        {
            return AttachedDocuments.Count > 0 && SelectedAttachDocument != null;
        }

        private void OnExecuteGoToAttachedCommand()
        {
            // For the project entry this navigates to the parent project's id.
            _navigationService.NavigateObject(SelectedAttachDocument.Id);
        }

        public void SaveAttachedDocument(WorkViewModel work)
        {
            // The work's list is replaced by a new list without the generated project entry.
            var attachedDocuments = AttachedDocuments.Where(doc => doc != _parentProjectDocument).ToList();
            work.AttachedDocuments = attachedDocuments;
        }

        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }
    }
}
