/*
 * Gives the SYRELIN code a database name built from the schedules id of the global objects, a
 * timekeeper mode that is always off, and an unload event that is raised on request.
 */
using System;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class DataBaseService : IDataBaseService
    {
        private readonly Guid _id;

        public DataBaseService(GlobalObjectsProc globalObjectsProc)
        {
            _id = globalObjectsProc.SchedulesId;
        }

        public string GetDataBaseName()
        {
            // The Guid is formatted with its default ToString form, so the name is "Pilot-ICE "
            // followed by the hyphenated id.
            return "Pilot-ICE " + _id;
        }
        public bool IsUsingTimeKeeperMode => false;

        public event Action PluginUnload;
        public void RaisePluginUnload()
        {
            PluginUnload?.Invoke();
        }
    }
}
