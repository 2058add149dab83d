/*
 * Exposes the calling thread's UI culture, read again on every access.
 */
using System.Globalization;
using System.Threading;

namespace Ru.SYRELIN.Localization
{
    public static class CultureHelper
    {

        public static CultureInfo CurrentUICulture => Thread.CurrentThread.CurrentUICulture;
    }
}
