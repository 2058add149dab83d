/*
 * Wraps the Pilot SDK services passed to the constructor behind one object that covers repository
 * queries, object and task editing, dialogs, navigation, search, licensing and access rights. The
 * SDK's observable streams are turned into Tasks by small observer classes for entities, search
 * results and licenses. Each of them subscribes, collects what it waits for, unsubscribes and
 * fires a callback once, and the facade completes a TaskCompletionSource from that callback. Every
 * live reader is held in _readers under _lockReader until its own callback removes it.
 * Higher-level methods such as GetRootObjectAsync chain these steps: search, load, widen access,
 * and create the object when it is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.CommonServices;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.DatabaseCache;
using Elvedex.SYRELIN.ErrorHandling;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi.Implementations;
using Ru.SYRELIN.Localization.Properties;
using TaskAttrNames = Elvedex.SYRELIN.PilotIce.Services.Stores.AttrNames.Task;
using AccessLevel = Elvedex.SYRELIN.Data.Models.AccessLevel;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
    /// <summary>
    /// Dispose only empties the reader list; it neither unsubscribes nor stops readers that are
    /// still waiting.
    /// </summary>
    public class AsconApiFacade : IAsconApiFacade, IDisposable
    {
        private readonly IObjectsRepository _repository;
        private readonly IObjectModifier _modifier;
        private readonly IPilotDialogService _dialogService;
        private readonly ITaskModifier _taskModifier;
        private readonly ILicenseManager _licenseManager;
        private readonly ITabServiceProvider _tabServiceProvider;
        private readonly ISearchService _searchService;
        private readonly IFileProvider _fileProvider;

        /// <summary>
        /// Parsed once in the constructor into GlobalRootId, the parent under which root objects
        /// are searched for and created.
        /// </summary>
        const string GlobalRootIdString = "2EA0EA87-69CB-400C-8909-59F1322814DA";

        /// <summary>
        /// Keeps a reference to every reader started by SubscribeAsync, SubscribeToSearchAsync and
        /// ConsumeLicense while it waits, and each reader's callback removes its own entry. Touch
        /// it only under _lockReader, because entries are added on worker threads and removed from
        /// callbacks that may run elsewhere.
        /// </summary>
        private readonly List<object> _readers = new List<object>();
        private readonly object _lockReader = new object();

        /// <summary>
        /// Stores the services without calling them; nothing is subscribed until a method asks for
        /// data.
        /// </summary>
        public AsconApiFacade(IObjectsRepository repository, IObjectModifier modifier,
            IPilotDialogService dialogService, ITaskModifier taskModifier, ILicenseManager licenseManager,
            ITabServiceProvider tabServiceProvider, ISearchService searchService, IFileProvider fileProvider)
        {
            _repository = repository;
            _modifier = modifier;
            _dialogService = dialogService;
            _taskModifier = taskModifier;
            _licenseManager = licenseManager;
            _tabServiceProvider = tabServiceProvider;
            _searchService = searchService;
            _fileProvider = fileProvider;

            // Guid.Parse throws FormatException on a malformed constant, so a bad value makes
            // construction fail.
            GlobalRootId = Guid.Parse(GlobalRootIdString);
        }

        public IObjectsRepository GetRepository()
        {
            return _repository;
        }

        public IObjectModifier GetModifier()
        {
            return _modifier;
        }

        public IObjectBuilder CreateObject(IDataObject parent, IType type)
        {
            return _modifier.Create(parent, type);
        }

        public IObjectBuilder CreateObject(Guid newGuid, Guid parentId, IType type)
        {
            return _modifier.CreateById(newGuid, parentId, type);
        }

        public IObjectBuilder EditObject(IDataObject obj)
        {
            return _modifier.Edit(obj);
        }

        /// <summary>
        /// Deletes through the shared modifier. An ArgumentException whose message is exactly
        /// "editedObject" becomes an ApplicationException carrying the localized busy-object text.
        /// </summary>
        public void DeleteObject(IDataObject obj)
        {
            try
            {
                _modifier.Delete(obj);
            }
            catch (ArgumentException ex)
            {
                if (ex.Message == "editedObject")
                {
                    throw new ApplicationException(Resources.ObjectIsBusyByAnotherUserMessage);
                }
                // A bare throw keeps the original stack trace for every other ArgumentException.
                throw;
            }
        }

        /// <summary>
        /// Returns false without calling the modifier when obj already sits under parent, so
        /// callers can tell whether a move was requested.
        /// </summary>
        public bool MoveObject(IDataObject obj, IDataObject parent)
        {
            if (parent.Id == obj.ParentId)
            {
                return false;
            }
            _modifier.Move(obj, parent);
            return true;
        }

        /// <summary>
        /// The builder argument only decides whether LastModifiedDate is stamped with local time;
        /// Apply is called on the shared modifier in both cases, including when the argument is
        /// null.
        /// </summary>
        public void Apply(IObjectBuilder objectBuilder = null)
        {
            objectBuilder?.SetAttribute("LastModifiedDate", DateTime.Now);
            _modifier.Apply();
        }

        /// <summary>
        /// Holds the fields AsconEntityReader needs from an SDK entity, so one reader type serves
        /// both data objects and tasks. Entity is what ends up in the result, and it may be a
        /// wrapper rather than the SDK instance.
        /// </summary>
        private struct EntityInfo<T>
        {
            public readonly T Entity;
            public readonly string Name;
            public readonly Guid Id;
            public readonly SynchronizationState SynchronizationState;
            public readonly DataState DataState;
            public readonly DateTime CreatedTime;

            public EntityInfo(T entity, Guid id, string name, SynchronizationState synchronizationState, DataState dataState, DateTime createdTime)
            {
                Entity = entity;
                Id = id;
                Name = name;
                SynchronizationState = synchronizationState;
                DataState = dataState;
                CreatedTime = createdTime;
            }
        }

        /// <summary>
        /// Waits until every requested id has been reported once as Alive or Deleted, then fires
        /// _loadedCallback a single time with the kept objects and unsubscribes. For ids {A, B}: A
        /// arrives Alive with a creation time and is kept, leaving {B}; B arrives Deleted, leaving
        /// nothing, so the callback gets [A].
        /// </summary>
        private class AsconEntityReader<TObject> : IObserver<TObject>
        {
            /// <summary>
            /// Ids still outstanding. Each id is removed when reported, so later notifications for
            /// it are ignored, and duplicate input ids collapse into one.
            /// </summary>
            readonly HashSet<Guid> _guids;

            private IDisposable _unsubscriber;

            /// <summary>
            /// Receives the result array and the reader itself, so the owner can remove exactly
            /// this reader from its list.
            /// </summary>
            private readonly Action<TObject[], AsconEntityReader<TObject>> _loadedCallback;

            private readonly Func<TObject, EntityInfo<TObject>> _getInfo;

            /// <summary>
            /// Stays null when the reader is built with no ids, because then the callback fires
            /// from the constructor and the source is never subscribed.
            /// </summary>
            private readonly HashSet<TObject> _readedObjects;

            /// <summary>
            /// Set before the callback runs, so OnNext and OnError, which check it under
            /// _lockObject, never fire the callback a second time.
            /// </summary>
            private bool _callbackIsFired;

            private readonly object _lockObject = new object();

            /// <summary>
            /// A separate lock for _unsubscriber, so that assigning the subscription and disposing
            /// it do not overlap across threads.
            /// </summary>
            private readonly object _unsubscriberLocker = new object();

            internal AsconEntityReader(ICollection<Guid> guids, IObservable<TObject> source,
                Func<TObject, EntityInfo<TObject>> getInfo, Action<TObject[], AsconEntityReader<TObject>> loadedCallback)
            {
                _guids = new HashSet<Guid>(guids);
                _loadedCallback = loadedCallback;
                _getInfo = getInfo;
                // An empty request completes at once with an empty array and creates no
                // subscription.
                if (guids.Count == 0)
                {
                    loadedCallback(new TObject[0], this);
                    return;
                }
                _readedObjects = new HashSet<TObject>();
                lock (_unsubscriberLocker)
                {
                    _unsubscriber = source.Subscribe(this);
                }

                // The source may push every notification during Subscribe. In that case the
                // callback already fired while _unsubscriber was still null, so TryToUnsubscribe
                // did nothing, and the subscription just returned has to be disposed here.
                if (_callbackIsFired)
                {
                    TryToUnsubscribe();
                }
            }

            public void OnNext(TObject value)
            {
                try
                {
                    lock (_lockObject)
                    {
                        // Notifications arriving after the result was delivered only retry
                        // dropping the subscription.
                        if (_callbackIsFired)
                        {
                            TryToUnsubscribe();
                            return;
                        }
                        if (value == null)
                        {
                            return;
                        }
                        EntityInfo<TObject> entityInfo = _getInfo(value);
                        // Non-null only for data objects; for tasks the object-state check below
                        // is skipped.
                        IDataObject dataObject = value as IDataObject;
                        // Объект был удален
                        if (entityInfo.DataState == DataState.Deleted)
                        {
                            if (!_guids.Contains(entityInfo.Id) || entityInfo.DataState == DataState.Unavailable)
                            {
                                return;
                            }
                            // A deleted id counts as answered but adds nothing to the result.
                            _guids.Remove(entityInfo.Id);
                            if (_guids.Count > 0)
                            {
                                return;
                            }
                            // Unsubscribing and setting the flag before the callback means a
                            // notification re-entering on the same thread from inside the callback
                            // returns early, because the lock is re-entrant and the flag is
                            // already set.
                            TryToUnsubscribe();
                            _callbackIsFired = true;
                            _loadedCallback(_readedObjects.ToArray(), this);
                        }
                        else if (entityInfo.DataState == DataState.Alive)
                        {
                            if (!_guids.Contains(entityInfo.Id))
                            {
                                return;
                            }
                            // An alive entity is kept only if it is not an IDataObject or its
                            // object state is Alive, and only if its creation time is not the
                            // default value. The id is removed either way, so such objects are
                            // left out of the result rather than waited for.
                            if ((dataObject == null || dataObject.ObjectStateInfo.State == ObjectState.Alive) && entityInfo.CreatedTime != default(DateTime))
                            {
                                _readedObjects.Add(entityInfo.Entity);
                            }
                            _guids.Remove(entityInfo.Id);
                            if (_guids.Count > 0)
                            {
                                return;
                            }
                            TryToUnsubscribe();
                            _callbackIsFired = true;
                            _loadedCallback(_readedObjects.ToArray(), this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and rethrown, so the exception still reaches the source that called
                    // OnNext.
                    Logger.Write(ex);
                    throw;
                }
            }

            public void OnCompleted()
            {
                
            }

            /// <summary>
            /// Set only by OnError; a non-null value tells the callback that the array is partial
            /// and the wait failed.
            /// </summary>
            internal Exception Error { get; private set; }

            /// <summary>
            /// An error ends the wait early. Error is set before the callback so the owner can tell
            /// failure from success, and the objects kept so far are passed along. An error after
            /// completion is ignored.
            /// </summary>
            public void OnError(Exception error)
            {
                lock (_lockObject)
                {
                    if (_callbackIsFired)
                    {
                        return;
                    }
                    Error = error;
                    TryToUnsubscribe();
                    _callbackIsFired = true;
                    _loadedCallback(_readedObjects.ToArray(), this);
                }
            }

            /// <summary>
            /// The null check outside the lock is a quick exit. The lock and the ?. inside it stop
            /// two concurrent calls from disposing the subscription twice.
            /// </summary>
            private void TryToUnsubscribe()
            {
                if (_unsubscriber == null)
                {
                    return;
                }
                lock (_unsubscriberLocker)
                {
                    _unsubscriber?.Dispose();
                    _unsubscriber = null;
                }
            }
        }

        /// <summary>
        /// Turns a license consume stream into one LicenseStatus reported through the callback; on
        /// error it loads the license info to tell the reasons for failure apart.
        /// </summary>
        internal class LicenseReader : IObserver<bool>
        {
            private readonly Action<LicenseStatus, LicenseReader> _loadedCallback;

            private IDisposable _unsubscriber;

            private readonly object _unsubscriberLocker = new object();

            private ILicenseManager _licenseManager;

            private int _license;

            public LicenseReader(IObservable<bool> source, Action<LicenseStatus, LicenseReader> loadedCallback, ILicenseManager licenseManager, int license)
            {
                _licenseManager = licenseManager;
                _license = license;
                _loadedCallback = loadedCallback;
                lock (_unsubscriberLocker)
                {
                    _unsubscriber = source.Subscribe(this);
                }
            }

            /// <summary>
            /// true maps to Ok and false to LicenseHasNotFound; the subscription is disposed first,
            /// so only this value is handled.
            /// </summary>
            public void OnNext(bool value)
            {

                TryToUnsubscribe();

                LicenseStatus status = value ? LicenseStatus.Ok : LicenseStatus.LicenseHasNotFound;

                _loadedCallback(status, this);
            }

            /// <summary>
            /// Being async void, this returns to the source at the first await, and the callback
            /// runs later, once the license info has loaded.
            /// </summary>
            public async void OnError(Exception error)
            {
                LicenseStatus status = LicenseStatus.LicenseHasNotFound;

                LicenseInfoLoader licenseInfoLoader = new LicenseInfoLoader(_licenseManager);

                ILicenseInfo licenseInfo = await licenseInfoLoader.LoadLicenseInfoAsync(_license);

                // Checks run in priority order: a cheated license outranks an expired one, and
                // zero allowed seats is reported as not found. Any other case is taken as all
                // seats in use; for example, not cheated, not expired and MaxLicensesCount 5 gives
                // LicenseOwerflowCount. If no info loads, the status stays LicenseHasNotFound.
                if (licenseInfo != null)
                {
                    if (licenseInfo.IsCheated)
                    {
                        status = LicenseStatus.IsCheated;
                    }

                    else if (licenseInfo.IsExpired)
                    {
                        status = LicenseStatus.IsExpired;
                    }

                    else if (licenseInfo.MaxLicensesCount == 0)
                    {
                        status = LicenseStatus.LicenseHasNotFound;
                    }

                    else
                    {
                        status = LicenseStatus.LicenseOwerflowCount;
                    }
                }

                _loadedCallback(status, this);
            }

            public void OnCompleted()
            {

            }

            private void TryToUnsubscribe()
            {
                if (_unsubscriber == null)
                {
                    return;
                }
                lock (_unsubscriberLocker)
                {
                    _unsubscriber?.Dispose();
                    _unsubscriber = null;
                }
            }
        }

		internal class LicenseInfoReader : IObserver<ILicenseInfo>
        {
            private readonly Action<ILicenseInfo, LicenseInfoReader> _loadedCallback;

            private IDisposable _unsubscriber;

            private readonly object _unsubscriberLocker = new object();

            private ILicenseManager _licenseManager;

            private int _license;

            public LicenseInfoReader(IObservable<ILicenseInfo> source, Action<ILicenseInfo, LicenseInfoReader> loadedCallback, ILicenseManager licenseManager, int license)
            {
                _licenseManager = licenseManager;
                _license = license;
                _loadedCallback = loadedCallback;
                lock (_unsubscriberLocker)
                {
                    _unsubscriber = source.Subscribe(this);
                }
            }

            /// <summary>
            /// Passes the first license info from the source to the callback after dropping the
            /// subscription.
            /// </summary>
            public void OnNext(ILicenseInfo value)
            {
                TryToUnsubscribe();

                _loadedCallback?.Invoke(value, this);
            }

            public async void OnError(Exception error)
            {
                LicenseInfoLoader licenseInfoLoader = new LicenseInfoLoader(_licenseManager);

                ILicenseInfo licenseInfo = await licenseInfoLoader.LoadLicenseInfoAsync(_license);

                if (licenseInfo != null)
                {
                    throw new ApplicationException(error.Message);
                }
            }

            public void OnCompleted()
            {

            }

            private void TryToUnsubscribe()
            {
                if (_unsubscriber == null)
                {
                    return;
                }
                lock (_unsubscriberLocker)
                {
                    _unsubscriber?.Dispose();
                    _unsubscriber = null;
                }
            }
        }

        /// <summary>
        /// Adapts the license info observable to a Task. The first value completes it, an error
        /// completes it with null instead of faulting, and completion of the stream disposes the
        /// subscription.
        /// </summary>
        public class LicenseInfoLoader : IObserver<ILicenseInfo>
        {
            private IDisposable _licenseInfoObserver;
            private TaskCompletionSource<ILicenseInfo> _taskCompletion;
            private readonly ILicenseManager _licenseManager;

            public LicenseInfoLoader(ILicenseManager licenseManager)
            {
                _licenseManager = licenseManager;
            }

            /// <summary>
            /// Each call replaces the stored completion source and subscription, so one instance
            /// handles one pending load at a time.
            /// </summary>
            public Task<ILicenseInfo> LoadLicenseInfoAsync(int productId)
            {
                _taskCompletion = new TaskCompletionSource<ILicenseInfo>();
                _licenseInfoObserver = _licenseManager.LoadLicenseInfo(productId).Subscribe(this);
                return _taskCompletion.Task;
            }

            public void OnNext(ILicenseInfo licenseInfo)
            {
                // TrySetResult lets the first value or error decide the result; later ones are
                // ignored.
                _taskCompletion.TrySetResult(licenseInfo);
            }

            public void OnError(Exception error)
            {
                _taskCompletion.TrySetResult(null);
            }

            public void OnCompleted()
            {
                _licenseInfoObserver.Dispose();
            }
        }

        /// <summary>
        /// Loads the given data objects. With isCachedObjects each kept object is wrapped in
        /// PilotDataObject, while id, name, states and creation time are still read from the SDK
        /// object.
        /// </summary>
        public Task<IDataObject[]> SubscribeObjectsAsync(ICollection<Guid> ids, bool isCachedObjects = false)
        {
            return SubscribeAsync(ids, _repository.SubscribeObjects(ids),
                x =>
                {
                    IDataObject obj = isCachedObjects ? new PilotDataObject(x) : x;
                    return new EntityInfo<IDataObject>(obj, x.Id, x.DisplayName, x.SynchronizationState, x.State, x.Created);
                });
        }

        /// <summary>
        /// Resolves to an empty array on the thread pool without querying the repository.
        /// </summary>
        public Task<ITaskMessage[]> SubscribeTaskMessagesAsync(ICollection<Guid> ids)
        {
            return Task.Run(() => new ITaskMessage[0]);
        }

        [Obsolete("ITaskObject is obsolete. Use SubscribeObjectsAsync for getting tasks")]
        public Task<ITaskObject[]> SubscribeTasksAsync(ICollection<Guid> ids, bool isCachedTasks = false)
        {
            // The task counterpart of SubscribeObjectsAsync. Tasks get an empty name here, and
            // with isCachedTasks each one is wrapped in PilotTaskObject.
            return SubscribeAsync(ids, _repository.SubscribeTasks(ids), 
                x =>
                {
                    ITaskObject obj = isCachedTasks ? new PilotTaskObject(x) : x;
                    return new EntityInfo<ITaskObject>(obj, x.Id, string.Empty, x.SynchronizationState, x.DataState, x.Created);
                });
        }

        public Task<ISearchResult> SubscribeSearchResultAsync(IObservable<ISearchResult> searchResult)
        {
            return SubscribeToSearchAsync(searchResult);
        }

        /// <summary>
        /// Builds the reader on a new thread and bridges its callback into a Task: an error
        /// reported to the reader faults the task, otherwise the task gets the collected array. If
        /// construction throws, for example in Subscribe, SetException faults the task instead.
        /// </summary>
        private Task<T[]> SubscribeAsync<T>(ICollection<Guid> ids, IObservable<T> source,
            Func<T, EntityInfo<T>> getInfo)
        {
            TaskCompletionSource<T[]> taskCompletion = new TaskCompletionSource<T[]>();

            Thread thread = new Thread(() =>
                {
                    try
                    {
                        AsconEntityReader<T> reader = new AsconEntityReader<T>(ids, source, getInfo,
                            (result, subscriber) =>
                            {
                                if (subscriber.Error != null)
                                {
                                    taskCompletion.TrySetException(subscriber.Error);
                                }
                                else
                                {
                                    taskCompletion.TrySetResult(result);
                                }
                                // The callback removes the reader that fired it, matching the Add
                                // below.
                                lock (_lockReader)
                                {
                                    _readers.Remove(subscriber);
                                }
                            });
                        lock (_lockReader)
                        {
                            _readers.Add(reader);
                        }
                    }
                    catch (Exception ex)
                    {
                        taskCompletion.SetException(ex);
                    }
                });
            // The apartment state has to be requested before Start, since it can only be set on a
            // thread that has not started; TrySetApartmentState reports failure by returning false
            // rather than throwing.
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
            return taskCompletion.Task;
        }

        /// <summary>
        /// Follows the same thread, registration and removal pattern as SubscribeAsync, but waits
        /// for a single search result.
        /// </summary>
        private Task<ISearchResult> SubscribeToSearchAsync(IObservable<ISearchResult> source)
        {
            TaskCompletionSource<ISearchResult> taskCompletion = new TaskCompletionSource<ISearchResult>();

            Thread thread = new Thread(() =>
            {
                try
                {
                    AsconSearchReader reader = new AsconSearchReader(source,
                        (result, subscriber) =>
                        {
                            if (subscriber.Error != null)
                            {
                                taskCompletion.TrySetException(subscriber.Error);
                            }
                            else
                            {
                                taskCompletion.TrySetResult(result);
                            }
                            lock (_lockReader)
                            {
                                _readers.Remove(subscriber);
                            }
                        });
                    lock (_lockReader)
                    {
                        _readers.Add(reader);
                    }
                }
                catch (Exception ex)
                {
                    taskCompletion.SetException(ex);
                }
            });
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
            return taskCompletion.Task;
        }

        private class SearchResultsEventArgs : EventArgs
        {
            public SearchResultsEventArgs(SearchResultKind kind, List<Guid> ids, long total)
            {
                Kind = kind;
                Ids = ids;
                Total = total;
            }

            public SearchResultKind Kind { get; private set; }

            public List<Guid> Ids { get; private set; }

            public long Total { get; private set; }
        }

        /// <summary>
        /// Delivers the first search result whose kind is not Local and then unsubscribes; Local
        /// results are skipped while it keeps waiting for another kind.
        /// </summary>
        private class AsconSearchReader : IObserver<ISearchResult>
        {
            private IDisposable _unsubscriber;

            private readonly Action<ISearchResult, AsconSearchReader> _loadedCallback;

            private ISearchResult _readedObject;

            private bool _callbackIsFired;

            private readonly object _lockObject = new object();

            private readonly object _unsubscriberLocker = new object();

            internal AsconSearchReader(IObservable<ISearchResult> source,
                Action<ISearchResult, AsconSearchReader> loadedCallback)
            {
                _loadedCallback = loadedCallback;
                lock (_unsubscriberLocker)
                {
                    _unsubscriber = source.Subscribe(this);
                }

                // Same check as in AsconEntityReader: a result pushed during Subscribe fired the
                // callback before _unsubscriber was assigned.
                if (_callbackIsFired)
                {
                    TryToUnsubscribe();
                }
            }

            private void OnSearchResultsLoaded(ISearchResult value)
            {
                if (_callbackIsFired)
                {
                    TryToUnsubscribe();
                    return;
                }
                // Local results are ignored, so the task completes only when a result of another
                // kind arrives.
                if (value.Kind == SearchResultKind.Local)
                {
                    return;
                }
                if (_readedObject == value)
                {
                    return;
                }
                _readedObject = value;

                TryToUnsubscribe();
                _callbackIsFired = true;
                _loadedCallback(_readedObject, this);
            }

            public void OnNext(ISearchResult value)
            {
                try
                {
                    lock (_lockObject)
                    {
                        OnSearchResultsLoaded(value);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(ex);
                    throw;
                }
            }

            public void OnCompleted()
            {

            }

            internal Exception Error { get; private set; }

            /// <summary>
            /// On error the callback gets _readedObject, which is still null here, because a result
            /// is stored only at the moment the callback fires; Error is set so the owner faults
            /// the task.
            /// </summary>
            public void OnError(Exception error)
            {
                lock (_lockObject)
                {
                    if (_callbackIsFired)
                    {
                        return;
                    }
                    Error = error;
                    TryToUnsubscribe();
                    _callbackIsFired = true;
                    _loadedCallback(_readedObject, this);
                }
            }

            private void TryToUnsubscribe()
            {
                if (_unsubscriber == null)
                {
                    return;
                }
                lock (_unsubscriberLocker)
                {
                    _unsubscriber?.Dispose();
                    _unsubscriber = null;
                }
            }
        }

        public IType GetType(string name)
        {
            return _repository.GetType(name);
        }

        public IEnumerable<IPerson> GetPersons()
        {
            return _repository.GetPeople();
        }
        public IPerson GetPerson(int id)
        {
            return _repository.GetPerson(id);
        }

        public IEnumerable<IOrganisationUnit> GetOrganisationUnits()
        {
            return _repository.GetOrganisationUnits();
        }

        public IOrganisationUnit GetOrganisationUnit(int id)
        {
            return _repository.GetOrganisationUnit(id);
        }

        public IPerson GetCurrentPerson()
        {
            return _repository.GetCurrentPerson();
        }

        public IEnumerable<IDataObject> SelectObjectDialog()
        {
            return _dialogService.ShowDocumentsSelectorDialog();
        }

        [Obsolete]
        public IEnumerable<ITaskObject> SelectTaskDialog()
        {
            return _dialogService.ShowTasksSelectorDialog();
        }

        public void ShowAccessDialog(IEnumerable<Guid> objectIds)
        {
            _dialogService.ShowSharingSettingsDialog(objectIds);
        }

        /// <summary>
        /// Builds a task of type task_simple but does not apply it. The current person's main
        /// position becomes initiator and the given person's main position becomes executor, so
        /// both must have a main position. Attachments, deadline, title and description are set on
        /// the builder, and the caller commits it with Apply.
        /// </summary>
        public IObjectBuilder CreateTask(string title, string description, IPerson person,
            DateTime endDate, IEnumerable<Guid> attachmentIds)
        {
            IType type = _repository.GetType("task_simple");
            IObjectBuilder task = _modifier.CreateTask(type);
            var currrentPerson = _repository.GetCurrentPerson();
            task.SetInitiator(currrentPerson.MainPosition.Position);
            task.SetExecutor(person.MainPosition.Position);
            task.SetAttachments(attachmentIds, _modifier);
            task.SetDeadline(endDate, false);
            task.SetAttribute("title", title);
            task.SetAttribute("description", description);
            return task;
        }

        [Obsolete]
        public ITaskBuilder EditTask(ITaskObject task)
        {
            // Stamps LastModifiedDate on the task builder at once; TaskApply commits through the
            // task modifier.
            ITaskBuilder taskBuilder = _taskModifier.EditTask(task);
            taskBuilder.SetAttribute("LastModifiedDate", DateTime.Now);
            return taskBuilder;
        }

        [Obsolete]
        public void TaskApply()
        {
            _taskModifier.Apply();
        }

        /// <summary>
        /// Consume is observed by a LicenseReader held in _readers until its callback runs. The
        /// method returns immediately, and loadedCallback later receives the status worked out by
        /// LicenseReader.
        /// </summary>
        public void ConsumeLicense(Action<LicenseStatus> loadedCallback, int licenseId = 608)
        {
            LicenseReader reader = new LicenseReader(_licenseManager.Consume(licenseId),
                (result, subscriber) =>
                {
                    loadedCallback(result);

                    lock (_lockReader)
                    {
                        _readers.Remove(subscriber);
                    }
                },
                _licenseManager, licenseId);
            lock (_lockReader)
            {
                _readers.Add(reader);
            }
        }

        public void ReleaseLicense(int licenseId = 608)
        {
            _licenseManager.Release(licenseId);
        }

        /// <summary>
        /// Without a project id the general storage path is returned. With one, the project path is
        /// used unless it comes back null or empty, in which case the general path is the fallback.
        /// </summary>
        public string GetStoragePath(Guid projectGuid = default(Guid))
        {
            if (projectGuid == default(Guid))
            {
                return _repository.GetStoragePath();
            }
            var absolutePath = _repository.GetStoragePath(projectGuid);
            return string.IsNullOrEmpty(absolutePath) ? _repository.GetStoragePath() : absolutePath;
        }

        public IEnumerable<IStorageDataObject> GetStorageItems(IEnumerable<string> absolutePaths)
        {
            return _repository.GetStorageObjects(absolutePaths);
        }

        /// <summary>
        /// Does nothing for non-admins, for a null id, or for an object that cannot be loaded. It
        /// takes the first non-deleted organisation unit as the root and gives each of that unit's
        /// direct child ids at least ViewEdit on the object; deeper units are not visited.
        /// </summary>
        public async Task SetFullAccessLevel(Guid? objectId)
        {
            if (!_repository.GetCurrentPerson().IsAdmin)
            {
                return;
            }

            if (objectId == null)
            {
                return;
            }

            var dataObject = (await SubscribeObjectsAsync(new List<Guid> {objectId.Value})).FirstOrDefault();

            if (dataObject == null)
            {
                return;
            }
            var organisationUnit =
                _repository.GetOrganisationUnits()
                    .FirstOrDefault(unit => !unit.IsDeleted);

            var rootChildren = organisationUnit?.Children;

            if (rootChildren == null)
            {
                return;
            }

            foreach (var child in rootChildren)
            {
                SetViewEditAccessLevel(child, dataObject);
            }
        }

        /// <summary>
        /// Skips a unit whose current level has a numeric enum value at least that of ViewEdit; a
        /// unit with no access record counts as None. Each grant is stamped and applied separately,
        /// so three children needing access mean three Apply calls.
        /// </summary>
        private void SetViewEditAccessLevel(int? rootUnitId, IDataObject dataObject)
        {
            if (rootUnitId == null)
            {
                return;
            }

            var accessLevel = GetAccessLevel(dataObject, rootUnitId.Value);
            if ((int) accessLevel >= (int) Ascon.Pilot.SDK.AccessLevel.ViewEdit)
            {
                return;
            }
            IObjectBuilder objectBuilder = _modifier.Edit(dataObject);
            objectBuilder.SetAccessRights(rootUnitId.Value, Ascon.Pilot.SDK.AccessLevel.ViewEdit, DateTime.MaxValue, true);
            objectBuilder.SetAttribute("LastModifiedDate", DateTime.Now);
            _modifier.Apply();
        }

        public ITabServiceProvider GetTabServiceProvider()
        {
            return _tabServiceProvider;
        }

        public void NavigateObject(Guid guid)
        {
            _tabServiceProvider.ShowElement(guid);
        }

        public ISearchService GetSearchService()
        {
            return _searchService;
        }

        public IFileProvider GetFileProvider()
        {
            return _fileProvider;
        }

        /// <summary>
        /// Translates the object's SDK access records into UserRight entries over the cached
        /// resources; an object that cannot be loaded yields an empty list.
        /// </summary>
        public async Task<List<UserRight>> GetUserRightsForObjectAsync(Id id)
        {
            List<UserRight> userRights = new List<UserRight>();

            // Разрешения на объект пользователям, группам, ролям, позициям
            List<Resource> resources = ResourceCache.AllResourcesList;

            IDataObject dataObject = await this.SubscribeObjectAsync(id.Value, true);

            if (dataObject == null)
            {
                return userRights;
            }

            if (dataObject.IsSecret)
            {
                // A secret object first gets Read for the first node of the cached resource tree.
                userRights.Add(new UserRight(ResourceCache.AllResourcesTree.First(), AccessLevel.Read));
            }

            // Looks up non-deleted units by id; a later unit with the same id replaces an earlier
            // one.
            Dictionary<int, IOrganisationUnit> orgDictionaty = new Dictionary<int, IOrganisationUnit>();
            foreach (IOrganisationUnit organisationUnit in GetOrganisationUnits().Where(unit => !unit.IsDeleted))
            {
                 orgDictionaty[organisationUnit.Id] = organisationUnit;
            }

            // Records whose unit is unknown or deleted are skipped.
            foreach (var accessRecord in dataObject.Access2)
            {
                IOrganisationUnit pilotOrgUnit = orgDictionaty.FindOrganisationUnits(new[] { accessRecord.OrgUnitId }).FirstOrDefault();
                if (pilotOrgUnit == null)
                {
                    continue;
                }

                Resource resource;
                // A position resolves to the person whose main position it is, and from there to
                // the cached resource with role Resource for that person's id; SingleOrDefault
                // throws if two people share that main position. Any other unit is matched by its
                // own id among resources of any other role.
                if (pilotOrgUnit.IsPosition)
                {
                    IEnumerable<IPerson> persons = GetPersons();
                    var person = persons.SingleOrDefault(x => x.MainPosition != null && x.MainPosition.Position == pilotOrgUnit.Id);
                    resource = resources.FirstOrDefault(u => u.ResourceId.Value == person?.Id && u.ResourceId.Role == ResourceRole.Resource);
                }
                else
                {
                    resource = resources.FirstOrDefault(u => u.ResourceId.Value == pilotOrgUnit.Id && u.ResourceId.Role != ResourceRole.Resource);
                }

                // Only the four SDK levels below are translated, for example ViewCreate to
                // ReadDecompose; any other level leaves NotSet, and the record adds nothing.
                AccessLevel newLevel = AccessLevel.NotSet;

                switch (accessRecord.Access.AccessLevel)
                {
                    case Ascon.Pilot.SDK.AccessLevel.None:
                        newLevel = AccessLevel.Deny;
                        break;
                    case Ascon.Pilot.SDK.AccessLevel.View:
                        newLevel = AccessLevel.Read;
                        break;
                    case Ascon.Pilot.SDK.AccessLevel.ViewCreate:
                        newLevel = AccessLevel.ReadDecompose;
                        break;
                    case Ascon.Pilot.SDK.AccessLevel.ViewEdit:
                        newLevel = AccessLevel.ReadWrite;
                        break;
                }

                if (newLevel != AccessLevel.NotSet)
                {
                    userRights.Add(new UserRight(resource, newLevel));
                }
            }

            return userRights;
        }


        public Guid GlobalRootId { get; }

        /// <summary>
        /// Searches for a SYRELIN_Root object directly under GlobalRootId, capped at one hit. When
        /// one is found, its access is widened through SetFullAccessLevel, which does nothing for
        /// non-admins, and the object is then loaded. When none is found, it is created only if
        /// createNew is true; otherwise the result is null.
        /// </summary>
        public async Task<IDataObject> GetRootObjectAsync(bool createNew = false)
        {
            ISearchService searchService = GetSearchService();
            IQueryBuilder queryBuilder = searchService.GetQueryBuilder(this, "SYRELIN_Root");
            queryBuilder.MaxResults(1)
                .Must(ObjectFields.ParentId.Be(GlobalRootId));
            ISearchResult searchResult = await SubscribeSearchResultAsync(searchService.Search(queryBuilder));
            if (!searchResult.Result.Any())
            {
                return createNew ? await CreateRootObjectAsync() : null;
            }
            var syrelinRootId = searchResult.Result.First();
            await SetFullAccessLevel(syrelinRootId);
            return await this.SubscribeObjectAsync(syrelinRootId);
        }

        /// <summary>
        /// Runs the same query without a useful cap; an empty search returns a new empty list.
        /// </summary>
        public async Task<IEnumerable<Guid>> GetRootObjectIdsAsync()
        {
            ISearchService searchService = GetSearchService();
            IQueryBuilder queryBuilder = searchService.GetQueryBuilder(this, "SYRELIN_Root");
            queryBuilder.MaxResults(int.MaxValue)
                .Must(ObjectFields.ParentId.Be(GlobalRootId));
            ISearchResult searchResult = await SubscribeSearchResultAsync(searchService.Search(queryBuilder));
            return searchResult.Result.Any()
                ? searchResult.Result
                : new List<Guid>();
        }

        /// <summary>
        /// Maps the enum to a state name through TaskStates, then to the first user state with that
        /// name; the result is Guid.Empty when either step finds nothing.
        /// </summary>
        public Guid GetState(TaskState state)
        {
            string stateName;
            IEnumerable<IUserState> userStates = _repository.GetUserStates();
            return TaskAttrNames.TaskStates.TryGetValue(state, out stateName)
                ? (userStates.FirstOrDefault(s => s.Name == stateName)?.Id ?? Guid.Empty)
                : Guid.Empty;
        }

        /// <summary>
        /// Reverse mapping: an unknown id gives TaskState.None, while a known state whose name is
        /// absent from TaskStates gives the Key of a default KeyValuePair, that is
        /// default(TaskState).
        /// </summary>
        public TaskState GetState(Guid state)
        {
            IEnumerable<IUserState> userStates = _repository.GetUserStates();
            IUserState userState = userStates.FirstOrDefault(s => s.Id == state);
            return userState == null
                ? TaskState.None
                : TaskAttrNames.TaskStates.FirstOrDefault(p => p.Value == userState.Name).Key;
        }

        /// <summary>
        /// True when the task_simple state machine has a transition from fromState to toState that
        /// is open to all (an empty position list) or lists role. The machine is found by parsing
        /// the state attribute's Configuration as a Guid. A missing type, attribute, machine or
        /// fromState entry, or an unparsable configuration, gives false. For example, a transition
        /// A to B limited to "&amp;executor" gives false for the default "&amp;initiator".
        /// </summary>
        public bool CanTransitState(Guid fromState, Guid toState, string role = "&initiator")
        {
            IAttribute stateAttribute = GetType("task_simple")?
                .Attributes.FirstOrDefault(t => t.Name == "state");
            if (stateAttribute == null)
            {
                return false;
            }

            if (!Guid.TryParse(stateAttribute.Configuration, out Guid stateMachineGuid))
            {
                return false;
            }

            IUserStateMachine stateMachine = _repository.GetUserStateMachines().FirstOrDefault(m => m.Id == stateMachineGuid);
            if (stateMachine == null)
            {
                return false;
            }

            if (stateMachine.StateTransitions.TryGetValue(fromState, out IEnumerable<ITransition> transitions))
            {
                return transitions?.Any(t => t.StateTo == toState && 
                       (!t.AvailableForPositionsSource.Any() || t.AvailableForPositionsSource.Contains(role))) ?? false;
            }

            return false;
        }

        public bool IsValidTaskConfiguration()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Throws for non-admins, and when the returned type's name does not equal SYRELIN_Root
        /// ignoring case. The object is created under the loaded global root object. Its id is read
        /// from the builder before Apply, so it can be used afterwards to widen access and reload
        /// the stored object.
        /// </summary>
        private async Task<IDataObject> CreateRootObjectAsync()
        {
            if (!GetCurrentPerson().IsAdmin)
            {
                throw new InvalidOperationException("У текущего пользователя недостаточно прав на создание глобальных объектов. Глобальные объекты не инициализированы.");
            }

            IType objType = GetType("SYRELIN_Root");
            if (!string.Equals(objType.Name, "SYRELIN_Root", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception("Не импортирована актуальная конфигурация БД.", new Exception("Не найден тип объектов SYRELIN_Root"));
            }
            IDataObject directObject = await this.SubscribeObjectAsync(GlobalRootId);
            IObjectBuilder builder = CreateObject(directObject, objType);
            var syrelinRootId = builder.DataObject.Id;
            Apply(builder);
            await SetFullAccessLevel(syrelinRootId);
            return await this.SubscribeObjectAsync(syrelinRootId);
        }

        /// <summary>
        /// Returns the level of the first access record for that unit, or None when the object has
        /// no record for it.
        /// </summary>
        private Ascon.Pilot.SDK.AccessLevel GetAccessLevel(IDataObject element, int positionId)
        {
            return element.Access2.FirstOrDefault(a => a.OrgUnitId == positionId)?.Access.AccessLevel ?? Ascon.Pilot.SDK.AccessLevel.None;
        }

        /// <summary>
        /// Only drops the references to pending readers; their subscriptions and callbacks are left
        /// as they are.
        /// </summary>
        public void Dispose()
        {
            lock (_lockReader)
            {
                _readers.Clear();
            }
        }
    }
}
