/*
 * Base for a store bound to one object id given at construction. Its Serialize and Deserialize fix
 * the model type to TModel and call the generic StoreBase versions.
 */
using System;
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public abstract class SingleStoreBase<TModel>:StoreBase
    {
        private readonly Guid _id;

        protected Guid Id
        {
            get { return _id;}
        }

        public SingleStoreBase(IAsconApiFacade asconApi, Guid id) : base(asconApi)
        {
            _id = id;
        }

        protected string Serialize(TModel model)
        {
            return base.Serialize(model);
        }

        protected TModel Deserialize(string xml)
        {
            return base.Deserialize<TModel>(xml);
        }


    }
}
