/*
 * Holds the styling and type of a single sheet cell, plus a formula value and the A1 range it
 * refers to. HorizontalReportBase reads these when it styles header and data cells.
 */
using System;
using ClosedXML.Excel;
using XLCellValues = ClosedXML.Excel.XLDataType;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
	public class ReportSheetCellOptions
	{
		public ReportSheetCellRotation Rotation { get; set; }
		public ReportSheetCellHorizontalAlign HorizontalAlign { get; set; }
		public ReportSheetCellVerticalAlign VerticalAlign { get; set; } = ReportSheetCellVerticalAlign.Center;
		public bool IsBold { get; set; }
		public double FontSize { get; set; } = 8;
		public string FontName { get; set; } = "Calibri";
		public XLColor FontColor { get; set; } = XLColor.Black;
		public XLColor BackgroundColor { get; set; } = XLColor.White;
		public XLCellValues CellType { get; set; }
		/// <summary>
		/// NaN means the column width or row height is left alone.
		/// </summary>
		public double Width { get; set; } = double.NaN;
		public double Height { get; set; } = double.NaN;
		public string NumberFormat { get; set; } = "#,##0";

		/// <summary>
		/// A shallow copy: the two XLColor values are shared with the original.
		/// </summary>
		public ReportSheetCellOptions Copy()
		{
			return new ReportSheetCellOptions
			{
				Rotation = Rotation,
				HorizontalAlign = HorizontalAlign,
				VerticalAlign = VerticalAlign,
				IsBold = IsBold,
				FontSize = FontSize,
				FontName = FontName,
				FontColor = FontColor,
				BackgroundColor = BackgroundColor,
				CellType = CellType,
				Width = Width,
				Height = Height,
				NumberFormat = NumberFormat
			};
		}
	}

	public class ReportSheetCellSimpleFunction
	{
		public string Name { get; set; }
		public CellRange Range { get; set; }

		public override string ToString()
		{
			return string.Format("={0}({1})", Name, Range);
		}
	}

	public class CellRange
	{
		public int LeftColNumber { get; set; }
		public int LeftRowNumber { get; set; }
		public int RightColNumber { get; set; }
		public int RightRowNumber { get; set; }

		public static string GetExcelColumnName(int columnNumber)
		{
			var dividend = columnNumber;
			var columnName = string.Empty;

			while (dividend > 0)
			{
				// Converts to bijective base 26 with letters A–Z. Example: 28 gives modulo 1, "B",
				// then dividend 1, giving "A", so the result is "AB". Zero or a negative number
				// yields an empty string.
				var modulo = (dividend - 1) % 26;
				columnName = Convert.ToChar(65 + modulo) + columnName;
				dividend = (dividend - modulo) / 26;
			}

			return columnName;
		}

		public override string ToString()
		{
			// Example: columns 2 and 2 with rows 5 and 10 give "B5:B10".
			return string.Format("{0}{1}:{2}{3}", GetExcelColumnName(LeftColNumber), LeftRowNumber, GetExcelColumnName(RightColNumber), RightRowNumber);
		}
	}
}
