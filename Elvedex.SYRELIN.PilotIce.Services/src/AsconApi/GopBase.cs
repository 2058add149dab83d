namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	using System.Threading.Tasks;

	using Ascon.Pilot.SDK;

	/// <summary>
	/// Shared flow for finding and creating the global SYRELIN objects. The root is fetched once and
	/// cached, so later calls ignore their createNew argument.
	/// </summary>
	public abstract class GopBase : IGlobalObjectProcessor
	{
		private IDataObject _root;

		protected GopBase(IAsconApiFacade asconApi)
		{
			this.AsconApi = asconApi;
			_root = null;
		}

		protected IAsconApiFacade AsconApi { get; }

		protected async Task<IDataObject> GetRootObjectAsync(bool createNew = false)
		{
			if (_root == null)
			{
				_root = await AsconApi.GetRootObjectAsync(createNew);
			}

			return _root;
		}

		/// <summary>
		/// Moves an object that sits elsewhere under the SYRELIN root. It does nothing if no root
		/// exists yet, and Apply is called only when a move happened.
		/// </summary>
		protected virtual async Task CheckObjectPlacement(IDataObject dataObject)
		{
			var root = await GetRootObjectAsync(false);
			if (root == null)
			{
				return;
			}

			// Если в корень объектов SYRELIN и так находится текущий объект
			if (root.Id == dataObject.ParentId)
			{
				return;
			}

			// Если объект перемещён
			if (AsconApi.MoveObject(dataObject, root))
			{
				AsconApi.Apply();
			}
		}

		protected abstract Task ProcessAsync(IDataObject data);

		protected abstract Task LoadAsync(IDataObject root);

		protected abstract Task PostProcessAsync(bool createNew);

		/// <summary>
		/// Scans children of the system root first, so stray SYRELIN objects are found and moved before
		/// the SYRELIN root's own children are scanned.
		/// </summary>
		public virtual async Task InitContainersAsync(bool createNew = false)
		{
			var aOrNoneDataObject =
				await AsconApi.SubscribeObjectAsync(SystemObjectIds.RootObjectId, false);
			if (aOrNoneDataObject != null)
			{
				var dataObjects = await AsconApi.SubscribeObjectsAsync(aOrNoneDataObject.Children, false);
				foreach (var dataObject in dataObjects)
				{
					await ProcessAsync(dataObject);
				}
			}

			var root = await GetRootObjectAsync(createNew);
			// Only createNew creates anything; without it LoadAsync throws when the root or any
			// required object is missing.
			if (createNew)
			{
				if (root != null)
				{
					var dataObjects = await AsconApi.SubscribeObjectsAsync(root.Children, false);
					foreach (var dataObject in dataObjects)
					{
						await ProcessAsync(dataObject);
					}
				}

				await PostProcessAsync(true);
			}
			else
			{
				await LoadAsync(root);
			}
		}
	}
}
