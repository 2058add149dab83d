/*
 * Holds one sheet row's cell values and styles, keyed by column Sid.
 */
using System.Collections.Generic;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
	public class ReportSheetRow
	{
		public IDictionary<string, object> Data { get; set; }
		public IDictionary<string, ReportSheetCellOptions> Options { get; set; }
	}
}
