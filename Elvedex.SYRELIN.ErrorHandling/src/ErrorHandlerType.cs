/*
 * Distinguishes error from warning severity; Error is the zero default value.
 */
namespace Elvedex.SYRELIN.ErrorHandling
{
    public enum ErrorHandlerType
    {
        Error,
        Warning
    }
}
