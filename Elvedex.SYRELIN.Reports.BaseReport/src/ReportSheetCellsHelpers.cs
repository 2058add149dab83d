/*
 * Enumerations for horizontal alignment, vertical alignment and rotation of report sheet cells.
 */
using System.Windows;
using ClosedXML.Excel;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
	public enum ReportSheetCellHorizontalAlign
	{
		Left,
		Center,
		Right,
		Justify
	}

	public enum ReportSheetCellVerticalAlign
	{
		Top,
		Center,
		Bottom
	}

	public enum ReportSheetCellRotation
	{
		None,
		Degree90
	}
}
