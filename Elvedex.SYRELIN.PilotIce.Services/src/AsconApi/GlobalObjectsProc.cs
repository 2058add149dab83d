/*
 * Tracks the ids of ten global container objects under the SYRELIN root, each recognised by its
 * type name, and creates the missing ones when allowed. GopBase.InitContainersAsync feeds
 * candidates to ProcessAsync, which moves matching objects under the root and records them. In
 * create mode, PostProcessAsync then creates whatever is still missing and grants full access to
 * all ten. In load mode, LoadAsync rescans the root's children and throws if any id is still
 * absent. Each nullable field is set once, so the first object of a type wins.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;

	using Ascon.Pilot.SDK;

	using Ru.SYRELIN.Localization.Properties;

	/// <summary>
	/// Finds the ten global container objects under the SYRELIN root by type name and, when allowed,
	/// creates the missing ones; each Id property throws until its object is found.
	/// </summary>
	public class GlobalObjectsProc : GopBase
	{
		#region fields

		/// <summary>
		/// Null until a SYRELIN_Schedule object is found or created; the nine fields below follow
		/// the same pattern for their own types.
		/// </summary>
		private Guid? _schedulesId;

		private Guid? _workDictId;

		private Guid? _roleContainerId;

		private Guid? _globalResourcePoolId;

		private Guid? _syrelinDataVersionId;

		private Guid? _layoutContainerId;

		private Guid? _customFieldDescriptionContainerId;

		private Guid? _customFieldContainerId;

		private Guid? _journalRecordContainerId;

		private Guid? _eventLogContainerId;

		#endregion

		#region constructors

		public GlobalObjectsProc(IAsconApiFacade asconApi)
			: base(asconApi)
		{
		}

		#endregion

		#region properties

		/// <summary>
		/// Each property reads .Value, which throws InvalidOperationException while the matching
		/// field is still null.
		/// </summary>
		public Guid SchedulesId => _schedulesId.Value;

		public Guid WorkDictId => _workDictId.Value;

		public Guid RoleContainerId => _roleContainerId.Value;

		public Guid GlobalResourcePoolId => _globalResourcePoolId.Value;

		public Guid SyrelinDataVersionId => _syrelinDataVersionId.Value;

		public Guid LayoutContainerId => _layoutContainerId.Value;

		public Guid CustomFieldDescriptionContainerId => _customFieldDescriptionContainerId.Value;

		public Guid CustomFieldContainerId => _customFieldContainerId.Value;

		public Guid JournalRecordContainerId => _journalRecordContainerId.Value;

		public Guid EventLogContainerId => _eventLogContainerId.Value;

		#endregion

		#region methods

		protected override async Task LoadAsync(IDataObject root)
		{
			if (root == null)
			{
				throw new Exception("Корневой каталог объектов SYRELIN не создан.");
			}

			// Unlike the folder processor, an empty root is rejected outright here with its own
			// message.
			if (root.Children.Any())
			{
				var objs = await AsconApi.SubscribeObjectsAsync(root.Children, false);
				foreach (var dataObject in objs)
				{
					SetObject(dataObject);
				}
			}
			else
			{
				throw new Exception("Отсутствуют корневые обекты SYRELIN.");
			}

			// Load mode never creates objects, so a single missing type fails the whole load.
			if (!_schedulesId.HasValue || !_workDictId.HasValue || !_roleContainerId.HasValue
				|| !_globalResourcePoolId.HasValue || !_syrelinDataVersionId.HasValue || !_layoutContainerId.HasValue
				|| !_customFieldDescriptionContainerId.HasValue || !_customFieldContainerId.HasValue
				|| !_journalRecordContainerId.HasValue || !_eventLogContainerId.HasValue)
			{
				throw new Exception("Отсутствует часть корневых объектов SYRELIN.");
			}
		}

		/// <summary>
		/// ProcessAsync uses this list to pick candidates; keep it in step with the SetObject
		/// switch and the PostProcessAsync calls, since a type missing here is skipped by
		/// ProcessAsync and never moved or recorded there.
		/// </summary>
		private readonly string[] _globalObjectTypes = new[]
			{
									   "SYRELIN_Schedule", "SYRELIN_Work_Dictionary", "SYRELIN_Role_Container",
									   "SYRELIN_Global_Resource_Pool", "SYRELIN_Data_Version", "SYRELIN_Layout_Container",
									   "SYRELIN_Custom_Field_Description_Container", "SYRELIN_Custom_Field_Container",
									   "SYRELIN_Journal_Record_Container", "SYRELIN_Event_Log_Container"
								   };

		private void SetObject(IDataObject dataObject)
		{
			// Objects are matched by type name rather than by any attribute, and unlisted names
			// are ignored.
			switch (dataObject.Type.Name)
			{
				case "SYRELIN_Schedule":
					if (!_schedulesId.HasValue)
					{
						_schedulesId = dataObject.Id;
					}

					break;
				case "SYRELIN_Work_Dictionary":
					if (!_workDictId.HasValue)
					{
						_workDictId = dataObject.Id;
					}

					break;
				case "SYRELIN_Role_Container":
					if (!_roleContainerId.HasValue)
					{
						_roleContainerId = dataObject.Id;
					}

					break;
				case "SYRELIN_Global_Resource_Pool":
					if (!_globalResourcePoolId.HasValue)
					{
						_globalResourcePoolId = dataObject.Id;
					}

					break;
				case "SYRELIN_Data_Version":
					if (!_syrelinDataVersionId.HasValue)
					{
						_syrelinDataVersionId = dataObject.Id;
					}

					break;
				case "SYRELIN_Layout_Container":
					if (!_layoutContainerId.HasValue)
					{
						_layoutContainerId = dataObject.Id;
					}

					break;
				case "SYRELIN_Custom_Field_Description_Container":
					if (!_customFieldDescriptionContainerId.HasValue)
					{
						_customFieldDescriptionContainerId = dataObject.Id;
					}

					break;
				case "SYRELIN_Custom_Field_Container":
					if (!_customFieldContainerId.HasValue)
					{
						_customFieldContainerId = dataObject.Id;
					}

					break;
				case "SYRELIN_Journal_Record_Container":
					if (!_journalRecordContainerId.HasValue)
					{
						_journalRecordContainerId = dataObject.Id;
					}

					break;
				case "SYRELIN_Event_Log_Container":
					if (!_eventLogContainerId.HasValue)
					{
						_eventLogContainerId = dataObject.Id;
					}

					break;
			}
		}

		/// <summary>
		/// Objects of other types are skipped; matching ones are moved under the SYRELIN root before
		/// their id is recorded.
		/// </summary>
		protected override async Task ProcessAsync(IDataObject dataObject)
		{
			// A null entry in a subscription result is skipped instead of failing.
			if (dataObject == null)
			{
				return;
			}

			if (!_globalObjectTypes.Contains(dataObject.Type.Name))
			{
				return;
			}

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

			// Each call does nothing when its id is already known; otherwise it creates the object
			// or throws. Once all ten return, every field has a value and the access calls below
			// receive non-null ids.
			CreateGlobalObject(root, "SYRELIN_Schedule", createNew, ref _schedulesId);
			CreateGlobalObject(root, "SYRELIN_Work_Dictionary", createNew, ref _workDictId);
			CreateGlobalObject(root, "SYRELIN_Role_Container", createNew, ref _roleContainerId);
			CreateGlobalObject(root, "SYRELIN_Global_Resource_Pool", createNew, ref _globalResourcePoolId);
			CreateGlobalObject(root, "SYRELIN_Data_Version", createNew, ref _syrelinDataVersionId);
			CreateGlobalObject(root, "SYRELIN_Layout_Container", createNew, ref _layoutContainerId);
			CreateGlobalObject(root, "SYRELIN_Custom_Field_Description_Container", createNew, ref _customFieldDescriptionContainerId);
			CreateGlobalObject(root, "SYRELIN_Custom_Field_Container", createNew, ref _customFieldContainerId);
			CreateGlobalObject(root, "SYRELIN_Journal_Record_Container", createNew, ref _journalRecordContainerId);
			CreateGlobalObject(root, "SYRELIN_Event_Log_Container", createNew, ref _eventLogContainerId);

			// Access is set for all ten ids, including those found rather than created during this
			// run.
			await AsconApi.SetFullAccessLevel(_schedulesId);
			await AsconApi.SetFullAccessLevel(_workDictId);
			await AsconApi.SetFullAccessLevel(_roleContainerId);
			await AsconApi.SetFullAccessLevel(_globalResourcePoolId);
			await AsconApi.SetFullAccessLevel(_syrelinDataVersionId);
			await AsconApi.SetFullAccessLevel(_layoutContainerId);
			await AsconApi.SetFullAccessLevel(_customFieldDescriptionContainerId);
			await AsconApi.SetFullAccessLevel(_customFieldContainerId);
			await AsconApi.SetFullAccessLevel(_journalRecordContainerId);
			await AsconApi.SetFullAccessLevel(_eventLogContainerId);
		}

		/// <summary>
		/// Returns false when the id was already known and true after creating the object; the ref
		/// parameter writes the new id straight into the caller's field. Example: with _workDictId
		/// null, createNew true and an admin user, a SYRELIN_Work_Dictionary is built under root
		/// and its id stored; with createNew false the same call throws instead.
		/// </summary>
		private bool CreateGlobalObject(
			IDataObject root,
			string typeName,
			bool createNew,
			ref Guid? globalObjectId)
		{
			if (globalObjectId.HasValue)
			{
				return false;
			}

			// The createNew check comes before the type lookup, so in load mode a missing id fails
			// even when the type exists.
			if (!createNew)
			{
				throw new InvalidOperationException(Resources.CreateGlobalObjectError2);
			}

			var type = AsconApi.GetType(typeName);
			// A returned type whose name differs from the requested one, compared
			// case-insensitively, is treated as absent from the configuration.
			if (!string.Equals(type.Name, typeName, StringComparison.InvariantCultureIgnoreCase))
			{
				throw new Exception(
					"Не импортирована актуальная конфигурация БД.",
					new Exception("Не найден тип объектов " + typeName));
			}

			if (AsconApi.GetCurrentPerson().IsAdmin)
			{
				var builder = AsconApi.CreateObject(root, type);
				// The id is stored before Apply, read from the builder's data object.
				globalObjectId = builder.DataObject.Id;
				AsconApi.Apply(builder);
			}
			else
			{
				throw new InvalidOperationException("У текущего пользователя недостаточно прав на создание глобальных объектов. Глобальные объекты не инициализированы.");
			}

			return true;
		}

		#endregion
	}
}
