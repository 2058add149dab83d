/*
 * Task states that IAsconApiFacade.GetState converts to and from state Guids.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	public enum TaskState
	{
		None,
		Assigned,
		InProgress,
		Revoked,
		OnValidation,
		Completed
	}
}
