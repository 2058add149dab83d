/*
 * Base for stores bound to one object id, narrowing StoreBase's generic XML serialization to a
 * single model type.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.Stores
{
	using System;

	using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

	public abstract class SingleStoreBase<TModel>
: StoreBase
	{
		private readonly Guid _id;

		public SingleStoreBase(IAsconApiFacade asconApi, Guid id)
	: base(asconApi)
		{
			_id = id;
		}

		protected Guid Id => _id;

		protected string Serialize(TModel model)
		{
			return base.Serialize<TModel>(model);
		}

		protected TModel Deserialize(string xml)
		{
			return base.Deserialize<TModel>(xml);
		}
	}
}
