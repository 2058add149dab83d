/*
 * Resource state changes: dismissed or restored.
 */
namespace Elvedex.SYRELIN.Data.Models.Log.EventTypes
{
    public enum ResourceStateType
    {
        IsDismissed,
        IsRestored
    }
}
