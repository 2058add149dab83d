/*
 * Unsigned error-code constants; comparing a signed int code requires an unchecked conversion.
 */
namespace Elvedex.SYRELIN.ErrorHandling
{
	public static class ErrorCodes
	{
		public const uint CLIPBOARD_CANT_OPEN = 0x800401D0; // -2147221040
	}
}
