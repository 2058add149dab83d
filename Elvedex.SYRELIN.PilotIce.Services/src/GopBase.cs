/*
 * Base for global object processors. It holds the facade for subclasses, which receive objects one
 * by one through Process and finish in PostProcess with the root, where they create anything
 * missing.
 */
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public abstract class GopBase : IGlobalObjectProcessor
    {
        #region Fields

        private readonly IAsconApiFacade _asconApi;
   
        #endregion

        #region Methods
        protected IAsconApiFacade AsconApi
        {
            get { return _asconApi; }
        }

        public abstract void Process(IDataObject data);

        public abstract void PostProcess(IDataObject root);

        public GopBase(IAsconApiFacade asconApi)
        {
            _asconApi = asconApi;
        }

        #endregion
    }
}
