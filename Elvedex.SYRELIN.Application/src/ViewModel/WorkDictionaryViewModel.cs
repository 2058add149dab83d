/*
 * Edits a WorkDictionary through an observable list of record view models. The initial records are
 * wrapped first, and only then is the change handler attached. From that point every add to or
 * removal from Works is copied into the dictionary. The add and delete commands come from a
 * CommandsFactory and are allowed only when the view is in edit mode and the permission allows
 * editing. Dispose releases those commands through the factory.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using Elvedex.SYRELIN.WpfTools.Commands;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class WorkDictionaryViewModel : BaseViewModel, IDisposable
    {
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private readonly IEnumerable<Resource> _resources;
        private readonly WorkDictionary _workDictionary;
        private readonly WorkDictionaryPermission _workDictionaryPermission;
        private WorkDictionaryRecordViewModel _selectedWork;
        
        public WorkDictionaryViewModel(WorkDictionary workDictionary, IEnumerable<Resource> resources,
            bool isEditMode, WorkDictionaryPermission workDictionaryPermission)
        {
            _workDictionary = workDictionary;
            // Copied into a list once so that every record view model gets the same sequence.
            _resources = resources.ToList();
            IsEditMode = isEditMode;
            _workDictionaryPermission = workDictionaryPermission;

            AddWork = _commandsFactory.CreateRelayCommand(param => OnAddWorkExecute(), param => OnAddWorkCanExecute());
            DeleteWork = _commandsFactory.CreateRelayCommand(param => OnDeleteWorkExecute(), param => OnDeleteWorkCanExecute());

            Works = new ObservableCollection<WorkDictionaryRecordViewModel>(_workDictionary.Select(record => new WorkDictionaryRecordViewModel(record, _resources)));
            // Attached after the initial fill, so the existing records are not added to the
            // dictionary a second time.
            Works.CollectionChanged += OnWorksCollectionChanged;
        }

        public bool IsEditMode { get; }

        public bool CanEdit => _workDictionaryPermission.CanEditWorkDictionaryTasks;

        /// <summary>
        /// Read-only when either the view is not in edit mode or the permission forbids editing
        /// tasks.
        /// </summary>
        public bool IsReadOnly => !IsEditMode || !CanEdit;

        public ObservableCollection<WorkDictionaryRecordViewModel> Works
        {
            get;
            set;
        }

        public RelayCommand AddWork { get; private set; }
        public RelayCommand DeleteWork { get; private set; }

        private void OnAddWorkExecute()
        {
            var newWork = new WorkDictionaryRecordViewModel(new WorkDictionaryRecord(), _resources);
            Works.Add(newWork);
        }

        private bool OnAddWorkCanExecute()
        {
            return !IsReadOnly;
        }

        /// <summary>
        /// After a removal the index steps back so the item that slid into the freed slot is
        /// checked too. Example: with items 0 and 1 selected, item 0 is removed, i returns to 0,
        /// and the old item 1, now at 0, is removed as well.
        /// </summary>
        private void OnDeleteWorkExecute()
        {
            for (int i = 0; i < Works.Count; i++)
            {
                if (Works[i].IsSelectedWork)
                {
                    Works.Remove(Works[i]);
                    i--;
                }
            }
        }
        
        private bool OnDeleteWorkCanExecute()
        {
            return !IsReadOnly && Works.Any(work => work.IsSelectedWork);
        }

        /// <summary>
        /// Lazy: the selection is read when the result is enumerated, not when this method is
        /// called.
        /// </summary>
        public IEnumerable<WorkDictionaryRecord> GetWorkToAddToPlan()
        {
            return Works.Where(x => x.IsSelectedWork)
                .Select(x => x.GetWorkDictionaryRecord());
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var work in args.NewItems.Cast<WorkDictionaryRecordViewModel>())
                    {
                        _workDictionary.Add(work.GetWorkDictionaryRecord());
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var work in args.OldItems.Cast<WorkDictionaryRecordViewModel>())
                    {
                        _workDictionary.Remove(work.GetWorkDictionaryRecord());
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only Add and Remove are mirrored into the dictionary. Any other action throws, including
        /// Reset, which ObservableCollection raises on Clear, and Move or Replace.
        /// </summary>
        private void OnWorksCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var work in args.NewItems.Cast<WorkDictionaryRecordViewModel>())
                    {
                        _workDictionary.Add(work.GetWorkDictionaryRecord());
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var work in args.OldItems.Cast<WorkDictionaryRecordViewModel>())
                    {
                        _workDictionary.Remove(work.GetWorkDictionaryRecord());
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void Dispose()
        {
            _commandsFactory.DisposeCommands();
        }
    }
}
