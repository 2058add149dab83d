/*
 * Declares one interface over Pilot SDK calls covering object building and moving, object and task
 * subscriptions, person and organisation lookup, selection dialogs, task building and licensing.
 * Object and task creation or editing return builders, and each has its own parameterless apply
 * method: Apply for objects, TaskApply for tasks.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using System;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public interface IAsconApiFacade
    {
        IObjectBuilder CreateObject(IDataObject parent, IType type);
        IObjectBuilder EditObject(IDataObject obj);
        void DeleteObject(IDataObject obj);
        void MoveObject(IDataObject obj, IDataObject parent);
        void Apply();
        IObservable<IDataObject> SubscribeObjects(params Guid[] ids);
        /// <summary>
        /// Unlike the observable overload, this one hands all loaded objects to the callback as a
        /// single array.
        /// </summary>
        void SubscribeObjects(Guid[] ids, Action<IDataObject[]> loadedCallback);
        IType GetType(string name);

        IEnumerable<IPerson> GetPersons();
        IPerson GetCurrentPerson();
        IEnumerable<IOrganisationUnit> GetOrganisationUnits();
        IEnumerable<IDataObject> SelectObjectDialog();


        IEnumerable<ITaskObject> SelectTaskDialog();
        void SubscribeTasks(Guid[] ids, Action<IEnumerable<ITaskObject>> loadedCallback );
        /// <summary>
        /// Attachments are passed as object ids, not data objects.
        /// </summary>
        ITaskBuilder CreateTask(
            string title, 
            string description,
              IPerson person,
              DateTime endDate,
              IEnumerable<Guid> attachmentIds);

        ITaskBuilder EditTask(ITaskObject task);
        void TaskApply();

        /// <summary>
        /// The licence outcome arrives through the bool callback rather than a return value.
        /// </summary>
        void ConsumeLicense(Action<bool> loadedCallback);
        void ReleaseLicence();
    }
}
