using System;

namespace Elvedex.SYRELIN.Application.Helpers
{
	public static class WindowsHelper
	{
		/// <summary>
		/// Определена ли текущая ОС как Windows XP и младше.
		/// </summary>
		public static bool IsWindowsXpOrLower => !IsWindowsVistaOrHigher;

		/// <summary>
		/// Определена ли текущая ОС как Windows Vista и старше.
		/// </summary>
		public static bool IsWindowsVistaOrHigher => Environment.OSVersion.Platform == PlatformID.Win32NT
			&& Environment.OSVersion.Version.Major >= 6;
	}
}
