/*
 * License check outcomes passed to the ConsumeLicense callback, with Ok equal to zero.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	public enum LicenseStatus
	{
		Ok = 0,
		IsCheated = 1,
		IsExpired = 2,
		LicenseHasNotFound = 3,
		LicenseOwerflowCount = 4
	}
}
