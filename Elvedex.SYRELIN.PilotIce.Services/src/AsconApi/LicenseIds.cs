/*
 * Holds the license id that ConsumeLicense and ReleaseLicense use by default.
 */
namespace Elvedex.SYRELIN.PilotIce.Services.AsconApi
{
	internal static class LicenseIds
	{
		public const int SyrelinLicenseId = 608;
	}
}
