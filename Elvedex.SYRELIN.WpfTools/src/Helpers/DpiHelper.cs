using System;
using System.Drawing;

namespace Elvedex.SYRELIN.WpfTools.Helpers
{
	/// <summary>
	/// Screen resolution of the system and lengths aligned to its pixels.
	/// </summary>
	public static class DpiHelper
	{
		/// <summary>
		/// WPF measures in device-independent units of 1/96 inch.
		/// </summary>
		private const double DeviceIndependentDpi = 96.0;

		/// <summary>
		/// Dots per inch of the screen, 96 at 100% scaling.
		/// </summary>
		public static double GetSystemDPI()
		{
			using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
			{
				return graphics.DpiX;
			}
		}

		/// <summary>
		/// Rounds a length in device-independent units to a whole number of screen pixels, so that
		/// edges are drawn sharp: at 120 dpi 10.3 gives 10.4 (13 pixels).
		/// </summary>
		public static double SnapToPixels(double value)
		{
			var scale = GetSystemDPI() / DeviceIndependentDpi;
			return Math.Round(value * scale) / scale;
		}
	}
}
