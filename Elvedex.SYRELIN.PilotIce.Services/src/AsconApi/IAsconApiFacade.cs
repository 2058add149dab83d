/*
 * Declares one disposable entry point to the Pilot SDK. It covers creating and editing objects
 * through IObjectBuilder, and async subscriptions that turn ids into loaded objects, tasks or
 * messages. It also covers lookups of people and organisation units, selection and access dialogs,
 * licensing, file storage and access rights. CreateObject, EditObject and CreateTask return the
 * same builder type that Apply accepts.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	public interface IAsconApiFacade : IDisposable
	{
		IObjectsRepository GetRepository();

		IObjectModifier GetModifier();

        /// <summary>
        /// Создать в ПК объекта IObjectBuilder для создания объектов.
        /// </summary>
        /// <param name="parent"> IDataObject объект родительского контейнера. Если объект не задан - null, созданный контейнер будет глобальным объектом </param>
        /// <param name="type"> Тип создаваемого контейнера </param>
        IObjectBuilder CreateObject(IDataObject parent, IType type);

		/// <summary>
		/// This overload takes raw Guids, so a caller can set the new object's id and name a parent
		/// without holding the parent's IDataObject.
		/// </summary>
		IObjectBuilder CreateObject(Guid newGuid, Guid parentId, IType type);

		IObjectBuilder EditObject(IDataObject obj);

		void DeleteObject(IDataObject obj);

		bool MoveObject(IDataObject obj, IDataObject parent);

		void Apply(IObjectBuilder objectBuilder = null);

		/// <summary>
		/// Ids go in as a collection and the results come back as an array; the cache flag defaults
		/// to false.
		/// </summary>
		Task<IDataObject[]> SubscribeObjectsAsync(ICollection<Guid> ids, bool isCachedObjects = false);

		Task<ITaskObject[]> SubscribeTasksAsync(ICollection<Guid> ids, bool isCachedTasks = false);

		Task<ITaskMessage[]> SubscribeTaskMessagesAsync(ICollection<Guid> ids);

		Task<ISearchResult> SubscribeSearchResultAsync(IObservable<ISearchResult> searchResult);

		IType GetType(string name);

		IEnumerable<IPerson> GetPersons();

		IPerson GetPerson(int id);

		IPerson GetCurrentPerson();

		IEnumerable<IOrganisationUnit> GetOrganisationUnits();

		IOrganisationUnit GetOrganisationUnit(int id);

		IEnumerable<IDataObject> SelectObjectDialog();

		IEnumerable<ITaskObject> SelectTaskDialog();

		void ShowAccessDialog(IEnumerable<Guid> objectIds);

		void NavigateObject(Guid guid);

		IObjectBuilder CreateTask(string title, string description, IPerson person, DateTime endDate, IEnumerable<Guid> attachmentIds);

		[Obsolete]
		ITaskBuilder EditTask(ITaskObject task);

		[Obsolete]
		void TaskApply();

		/// <summary>
		/// The license outcome arrives through the callback as a LicenseStatus rather than as a
		/// return value; both license methods default to the SYRELIN license id.
		/// </summary>
		void ConsumeLicense(Action<LicenseStatus> loadedCallback, int licenseId = LicenseIds.SyrelinLicenseId);

		void ReleaseLicense(int licenseId = LicenseIds.SyrelinLicenseId);

		string GetStoragePath(Guid projectGuid = new Guid());

		IEnumerable<IStorageDataObject> GetStorageItems(IEnumerable<string> absolutePaths);

		Task SetFullAccessLevel(Guid? objectId);

		ITabServiceProvider GetTabServiceProvider();

		ISearchService GetSearchService();

		IFileProvider GetFileProvider();

		Task<List<UserRight>> GetUserRightsForObjectAsync(Id id);

		Guid GlobalRootId { get; }

		Task<IDataObject> GetRootObjectAsync(bool createNew = false);

		Task<IEnumerable<Guid>> GetRootObjectIdsAsync();

		/// <summary>
		/// The two GetState overloads convert between TaskState values and state Guids, one in each
		/// direction.
		/// </summary>
		Guid GetState(TaskState state);
		
		TaskState GetState(Guid state);
		
		/// <summary>
		/// When no role is given, it defaults to the literal string "&amp;initiator".
		/// </summary>
		bool CanTransitState(Guid fromState, Guid toState, string role = "&initiator");

		bool IsValidTaskConfiguration();
	}

}
