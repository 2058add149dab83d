/*
 * Declares a two-stage contract: Process takes a single data object, and PostProcess takes a root
 * object.
 */
using Ascon.Pilot.SDK;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public interface IGlobalObjectProcessor
    {
        void Process(IDataObject data);
        void PostProcess(IDataObject root);
    }
}
