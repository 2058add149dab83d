/*
 * Wraps the Pilot SDK services behind IAsconApiFacade. Object and task edits are staged on their
 * modifiers and are written only by Apply or TaskApply, while lookups and dialogs pass straight
 * through. The callback-style subscriptions create an AsconReader that observes the repository
 * stream and keeps each value its filter accepts: synchronized, existing, requested, and not yet
 * collected by id. It calls the callback once, when it holds as many values as ids were asked for.
 * With an empty id array the callback runs at once with an empty array and nothing is subscribed.
 */
using System;
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using Microsoft.Practices.ServiceLocation;
using System.Linq;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class AsconApiFacade : IAsconApiFacade
    {
        #region Fields

        private readonly IObjectsRepository _repository; // Интерфейс доступа к объектам в базе.
        private readonly IObjectModifier _modifier; // Интерфейс записи внесенных изменений в базу
        private readonly IPilotDialogService _dialogService; // Интерфейс управление диалогом вызова документов
        /// <summary>
        /// Stages task changes apart from _modifier; they are written by TaskApply, not by Apply.
        /// </summary>
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        #endregion

        #region Constructors

        public AsconApiFacade(IObjectsRepository repository, IObjectModifier modifier, IPilotDialogService dialogService,ITaskModifier taskModifier,ILicenseManager licenseManager)
        {
            _repository = repository;
            _modifier = modifier;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create, Edit, Delete and Move only stage changes on the shared modifier, so one Apply
        /// commits every change staged since the previous one.
        /// </summary>
        public IObjectBuilder CreateObject(IDataObject parent, IType type)
        {
            return _modifier.Create(parent, type);
        }

        public IObjectBuilder EditObject(IDataObject obj)
        {
            return _modifier.Edit(obj);
        }

        public void DeleteObject(IDataObject obj)
        {
            _modifier.Delete(obj);
        }

        public void MoveObject(IDataObject obj, IDataObject parent)
        {
            _modifier.Move(obj, parent);
        }

        public void Apply()
        {
            _modifier.Apply();
        }

        public IObservable<IDataObject> SubscribeObjects(Guid[] ids)
        {
            return _repository.SubscribeObjects(ids);
        }

        /// <summary>
        /// The reader is not stored here; the subscription keeps it as its observer until it
        /// disposes itself after the callback.
        /// </summary>
        public void SubscribeObjects(Guid[] ids, Action<IDataObject[]> loadedCallback)
        {
            IObservable<IDataObject> source = SubscribeObjects(ids);
            new AsconReader<IDataObject>(ids,source,loadedCallback,IDataObjectOnNext);
            
        }

        public IType GetType(string name)
        {
            return _repository.GetType(name);
        }

        public IEnumerable<IPerson> GetPersons()
        {
            return _repository.GetPeople();
        }

        
        public IEnumerable<IOrganisationUnit> GetOrganisationUnits()
        {
            return _repository.GetOrganisationUnits();
        }

        public IPerson GetCurrentPerson()
        {
            return _repository.GetCurrentPerson();
        }

        public IEnumerable<IDataObject> SelectObjectDialog()
        {
            return _dialogService.ShowDocumentsSelectorDialog(null);
        }

        public IEnumerable<ITaskObject> SelectTaskDialog()
        {
            return _dialogService.ShowTasksSelectorDialog(null);
        }

        /// <summary>
        /// Same completion rule as SubscribeObjects, with ITaskObjectOnNext as the filter; the
        /// array the reader builds is handed over as the IEnumerable.
        /// </summary>
        public void SubscribeTasks(Guid[] ids, Action<IEnumerable<ITaskObject>> loadedCallback)
        {
            IObservable<ITaskObject> source = _repository.SubscribeTasks(ids);
            new AsconReader<ITaskObject>(ids, source, loadedCallback, ITaskObjectOnNext);
        }

        /// <summary>
        /// The person's main position is the only executor position; if NewTask yields several
        /// builders only the first is returned, and null if it yields none.
        /// </summary>
        public ITaskBuilder CreateTask(string title, string description, IPerson person, DateTime endDate, IEnumerable<Guid> attachmentIds)
        {
            var res = _taskModifier.NewTask(title, description, new[] {person.MainPosition.Position }, endDate, attachmentIds).FirstOrDefault();
            return res;
        }

        public ITaskBuilder EditTask(ITaskObject task)
        {
            return _taskModifier.EditTask(task);
        }

        public void TaskApply()
        {
            _taskModifier.Apply();
        }

        /// <summary>
        /// No filter and a single placeholder id, so the first value from Consume completes the
        /// reader and that bool is passed to the callback.
        /// </summary>
        public void ConsumeLicense(Action<bool> loadedCallback)
        {
            var source = _licenseManager.Consume(600);
            var a = new AsconReader<bool>(new[]{Guid.Empty},source, x => loadedCallback(x.First()));
        }

        /// <summary>
        /// Release takes the same argument that Consume was given.
        /// </summary>
        public void ReleaseLicence()
        {
            _licenseManager.Release(600);
        }

        #endregion

        /// <summary>
        /// A value counts only when it is synchronized, exists, is among the requested ids and is
        /// not already collected by id. For ids {A,B} and a stream A, A, C, B, it accepts A and
        /// then B; the repeated A and the unrequested C are dropped.
        /// </summary>
        private static bool IDataObjectOnNext(IDataObject obj, Guid[] guids, IEnumerable<IDataObject> resultObjects)
        {
            if (obj.SynchronizationState != SynchronizationState.Synchronized)
                return false;
            if (obj.State != DataState.Exists)
                return false;
            return guids.Contains(obj.Id) && !resultObjects.Any(x => x.Id == obj.Id);
        }

        /// <summary>
        /// Same rule for tasks, reading DataState where objects use State.
        /// </summary>
        private static bool ITaskObjectOnNext(ITaskObject obj, Guid[] guids, IEnumerable<ITaskObject> resultObjects)
        {
            if (obj.SynchronizationState != SynchronizationState.Synchronized)
                return false;
            if (obj.DataState != DataState.Exists)
                return false;
            return guids.Contains(obj.Id) && !resultObjects.Any(x => x.Id == obj.Id);
        }

        #region AsconReader class

        /// <summary>
        /// Collects values from one subscription until their count reaches the number of ids, then
        /// disposes the subscription and calls the callback once with the collected array.
        /// </summary>
        private class AsconReader<TObject> : IObserver<TObject>
        {
            private readonly Guid[] _guids;
            private readonly IDisposable _unscriber;
            private readonly Action<TObject[]> _loadedCallback;
            private readonly Func<TObject, Guid[], TObject[], bool> _onNext;
            private readonly HashSet<TObject> _resultObjects;
            private bool _callbackIsFired = false;
            public AsconReader(Guid[] guids, IObservable<TObject> source, Action<TObject[]> loadedCallback)
                : this(guids, source, loadedCallback, null)
            {

            }
            public AsconReader(Guid[] guids, IObservable<TObject> source, Action<TObject[]> loadedCallback, Func<TObject, Guid[], TObject[], bool> onNext)
            {
                _guids = guids;
                _loadedCallback = loadedCallback;
                _onNext = onNext;
                if (guids.Length == 0)
                {
                    loadedCallback(Enumerable.Empty<TObject>().ToArray());
                    return;
                }
                // Subscribe may deliver values synchronously. If that completes the reader before
                // _unscriber is assigned, TryToUnscribe inside OnNext finds null, so the
                // subscription is disposed here instead.
                _resultObjects = new HashSet<TObject>();
                _unscriber = source.Subscribe(this);
                if(_callbackIsFired)
                    TryToUnscribe();
            }
            private void TryToUnscribe()
            {
                if (_unscriber != null)
                {
                   _unscriber.Dispose();
                }
            }

            public void OnNext(TObject value)
            {
                // The lock serializes OnNext calls, so the count check and the single callback
                // cannot interleave.
                lock (_resultObjects)
                {
                    // Values arriving after completion only retry the disposal.
                    if (_callbackIsFired)
                    {
                        TryToUnscribe();
                        return;
                    }
                    // The filter sees a snapshot of the values collected so far; without a filter
                    // every value is accepted.
                    if (_onNext != null && _onNext(value, _guids, _resultObjects.ToArray())==false)
                        return;
                    _resultObjects.Add(value);
                    // Compares against the id count: two ids need two accepted values. Repeats are
                    // kept out only by the filter or by the HashSet's own equality.
                    if (_resultObjects.Count >= _guids.Length)
                    {
                        TryToUnscribe();
                        // The flag is set before the callback runs, so a value delivered from
                        // inside the callback on the same thread is ignored.
                        _callbackIsFired = true;
                        _loadedCallback(_resultObjects.ToArray());
                    }
                }


            }

            /// <summary>
            /// Completion is ignored; only the count of accepted values ends the wait.
            /// </summary>
            public void OnCompleted()
            {
                
            }

            /// <summary>
            /// Errors are only logged, and the callback is not invoked for them.
            /// </summary>
            public void OnError(Exception error)
            {
                global::SYRELIN.Helper.Log(error.ToString());
            }
        }

        #endregion
    }
}
