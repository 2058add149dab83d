/*
 * Keeps the ids of five plan folders under the SYRELIN root, recognised by their Name attribute,
 * and creates any that are missing. GopBase.InitContainersAsync drives it. ProcessAsync sees
 * candidate objects, moves plan folders under the root and records them. PostProcessAsync then
 * creates the missing folders in create mode, while LoadAsync rescans the root's children in load
 * mode and fails if any folder is still unknown. SetObject fills each of the five nullable fields
 * at most once, so the first match wins.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	using Ascon.Pilot.SDK;

	using Ru.SYRELIN.Localization.Properties;

	/// <summary>
	/// Finds the five plan folders of type SYRELIN_Plan_Folder by their Name attribute ("actual",
	/// "archived", "deleted", "finished", "templates") and creates missing ones.
	/// </summary>
	public class FolderObjectsProc : GopBase
	{
		#region fields

		/// <summary>
		/// Null until a folder named actual is seen or created; the four fields below follow the
		/// same pattern for their own names.
		/// </summary>
		private Guid? _actualId;

		private Guid? _archivedId;

		private Guid? _deletedId;

		private Guid? _finishedId;

		private Guid? _templatesId;

		#endregion

		#region constructors

		public FolderObjectsProc(IAsconApiFacade asconApi)
			: base(asconApi)
		{
		}

		#endregion

		#region properties

		/// <summary>
		/// Reading .Value on an empty Nullable throws InvalidOperationException, so these
		/// properties work only after initialisation has succeeded.
		/// </summary>
		public Guid ActualId => _actualId.Value;

		public Guid ArchivedId => _archivedId.Value;

		public Guid DeletedId => _deletedId.Value;

		public Guid FinishedId => _finishedId.Value;

		public Guid TemplatesId => _templatesId.Value;

		#endregion

		#region methods

		/// <inheritdoc />
		protected override async Task LoadAsync(IDataObject root)
		{
			if (root == null)
			{
				throw new Exception("Корневой каталог объектов SYRELIN не создан.");
			}

			// An empty root is not rejected here; it leaves every field null, so the check below
			// throws.
			if (root.Children.Any())
			{
				var objs = await AsconApi.SubscribeObjectsAsync(root.Children, false);
				foreach (var dataObject in objs)
				{
					SetObject(dataObject);
				}
			}

			if (!_actualId.HasValue || !_archivedId.HasValue || !_deletedId.HasValue
				|| !_finishedId.HasValue || !_templatesId.HasValue)
			{
				throw new Exception("Отсутствует часть папок планов SYRELIN.");
			}
		}

		private void SetObject(IDataObject dataObject)
		{
			// Matching is by the Name attribute alone: ProcessAsync passes only
			// SYRELIN_Plan_Folder objects, but LoadAsync passes every root child unfiltered.
			string objName = dataObject.GetAttribute<string>("Name");
			switch (objName)
			{
				case "actual":
					if (!_actualId.HasValue)
					{
						_actualId = dataObject.Id;
					}

					break;
				case "archived":
					if (!_archivedId.HasValue)
					{
						_archivedId = dataObject.Id;
					}

					break;
				case "deleted":
					if (!_deletedId.HasValue)
					{
						_deletedId = dataObject.Id;
					}

					break;
				case "finished":
					if (!_finishedId.HasValue)
					{
						_finishedId = dataObject.Id;
					}

					break;
				case "templates":
					if (!_templatesId.HasValue)
					{
						_templatesId = dataObject.Id;
					}

					break;
			}
		}

		protected override async Task ProcessAsync(IDataObject dataObject)
		{
			if (dataObject.Type.Name != "SYRELIN_Plan_Folder")
			{
				return;
			}

			// The folder is moved under the SYRELIN root before its id is recorded.
			await CheckObjectPlacement(dataObject);
			SetObject(dataObject);
		}

		protected override async Task PostProcessAsync(bool createNew)
		{
			var root = await GetRootObjectAsync(createNew);
			if (root == null)
			{
				throw new Exception("Корневой каталог объектов SYRELIN не создан.");
			}

			// CreateFolder either returns an id or throws, so once these five blocks finish every
			// field has a value and the access calls below get non-null ids.
			if (!_actualId.HasValue)
			{
				_actualId = CreateFolder(root, "actual", createNew);
			}

			if (!_archivedId.HasValue)
			{
				_archivedId = CreateFolder(root, "archived", createNew);
			}

			if (!_deletedId.HasValue)
			{
				_deletedId = CreateFolder(root, "deleted", createNew);
			}

			if (!_finishedId.HasValue)
			{
				_finishedId = CreateFolder(root, "finished", createNew);
			}

			if (!_templatesId.HasValue)
			{
				_templatesId = CreateFolder(root, "templates", createNew);
			}

			await AsconApi.SetFullAccessLevel(_actualId);
			await AsconApi.SetFullAccessLevel(_archivedId);
			await AsconApi.SetFullAccessLevel(_deletedId);
			await AsconApi.SetFullAccessLevel(_finishedId);
			await AsconApi.SetFullAccessLevel(_templatesId);
		}

		private Guid CreateFolder(
			IDataObject root,
			string name,
			bool createNew)
		{
			var type = AsconApi.GetType("SYRELIN_Plan_Folder");
			// A returned type whose name differs from the requested one, compared
			// case-insensitively, is treated as absent from the configuration.
			if (!string.Equals(type.Name, "SYRELIN_Plan_Folder", StringComparison.InvariantCultureIgnoreCase))
			{
				throw new Exception(
					"Не импортирована актуальная конфигурация БД.",
					new Exception("Не найден тип объектов SYRELIN_Plan_Folder"));
			}

			// The checks run in a fixed order: type, then createNew, then admin rights, so only an
			// admin in create mode gets a new folder.
			if (!createNew)
			{
				throw new InvalidOperationException(Resources.CreateGlobalObjectError2);
			}

			if (!AsconApi.GetCurrentPerson().IsAdmin)
			{
				throw new Exception("Глобальные объекты не инициализированы. Обратитесь к администратору.");
			}

			var builder = AsconApi.CreateObject(root, type);
			// The id is read from the builder's data object before Apply commits the new folder.
			var guid = builder.DataObject.Id;
			builder.SetAttribute("Name", name);
			AsconApi.Apply(builder);
			return guid;
		}
		#endregion
	}
}
