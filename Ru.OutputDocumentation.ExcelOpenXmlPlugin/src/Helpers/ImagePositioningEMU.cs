using System.Drawing;

namespace ExcelOpenXmlPlugin.Helpers
{
	/// <summary>
	/// Get an image and two corner positions to determine image size and position on a sheet.
	/// Size is calculated like in Excel.
	/// </summary>
	internal class ImagePositioningEMU
	{
		private readonly long _height;
		private readonly float _horizontalResolution;
		private readonly long _maxHeight;
		private readonly long _maxWidth;
		private readonly long _offsetX;
		private readonly long _offsetY;
		private readonly float _verticalResolution;
		private readonly long _width;


		/// <summary>
		/// Initializes a new instance of the <see cref="ImagePositioningEMU"/> class.
		///</summary>
		/// <param name="image"></param>
		/// <param name="maxWidth"></param>
		/// <param name="maxHeight"></param>
		/// <param name="offsetX"></param>
		/// <param name="offsetY"></param>
		public ImagePositioningEMU(Image image, int maxWidth, int maxHeight, int offsetX, int offsetY)
		{
			// Sizes and offsets are in pixels and are converted with the image's own resolution on
			// each read.
			_maxWidth = maxWidth;
			_maxHeight = maxHeight;
			_offsetX  = offsetX;
			_offsetY  = offsetY;
			_width = image.Width;
			_height = image.Height;
			_horizontalResolution = image.HorizontalResolution;
			_verticalResolution = image.VerticalResolution;
		}

		public long Height
		{
			get { return ConvertToEmu(_height, _verticalResolution); }
		}

		public long MaxHeight
		{
			get { return ConvertToEmu(_maxHeight, _verticalResolution); }
		}

		public long MaxWidth
		{
			get { return ConvertToEmu(_maxWidth, _horizontalResolution); }
		}

		public long OffsetX
		{
			get { return ConvertToEmu(_offsetX, _horizontalResolution); }
		}

		public long OffsetY
		{
			get { return ConvertToEmu(_offsetY, _verticalResolution); }
		}

		public long Width
		{
			get { return ConvertToEmu(_width, _horizontalResolution); }
		}

		/// <summary>
		/// Conversion the image measurements to DrawingML (A1) measurements (EMU)
		/// </summary>
		/// <param name="pixels"></param>
		/// <param name="resolution"></param>
		/// <returns></returns>
		/// <remarks>http://www.excelforum.com/excel-programming/814252-incell-pictures-and-size.html#post2806941</remarks>
		private long ConvertToEmu(long pixels, float resolution)
		{
			// 914400 EMU make one inch, so pixels divided by DPI gives inches; 96 pixels at 96 DPI
			// gives 914400.
			return (long)((914400 * pixels) / resolution);
		}
	}
}
