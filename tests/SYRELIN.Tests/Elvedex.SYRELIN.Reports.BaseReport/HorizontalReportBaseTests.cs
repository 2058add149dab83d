/*
 * Tests the base horizontal Excel report through SheetReport, a subclass whose PrepareData fills
 * the protected columns, rows, info lines and sheet flags. HorizontalReportRunner runs the private
 * DoReport by reflection on the test thread, with an inline reporter and a progress recorder. The
 * written file is then opened with ClosedXML to check layout, cell types, number formats,
 * formulas, widths and the auto-filter. Row builds rows from sid, value and type triples, and
 * SheetReport copies per-sid number formats from RowOptions into each row, so a test sets a format
 * once per column.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ClosedXML.Excel;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Reports.BaseReport;
using Xunit;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// HorizontalReportBase.Report runs DoReport inside the WPF progress window; these tests run the same
    /// private DoReport with a reporter that runs inline, and read the workbook back with ClosedXML.
    /// </summary>
    public class HorizontalReportBaseTests
    {
        [Fact]
        public void InfoLinesHeaderAndTypedRowsAreWrittenAsBuilt()
        {
            // The two rows have different column sets: the first lacks TOTAL and the second lacks
            // DATE, so missing cells can be checked.
            var report = new SheetReport
            {
                Info = new[] { "Plan A" },
                Rows = new[]
                {
                    Row(("NAME", "Design", XLDataType.Text), ("HOURS", 7.456, XLDataType.Number), ("DATE", new DateTime(2024, 3, 5), XLDataType.DateTime)),
                    Row(("NAME", "0012", XLDataType.Text), ("HOURS", 2.0, XLDataType.Number), ("TOTAL", 3.6, XLDataType.Number)),
                }
            };
            // HOURS gets a two-decimal format and TOTAL an empty one; PrepareData copies these
            // into every row's options for the same sid.
            report.RowOptions["HOURS"].NumberFormat = "#,##0.00";
            report.RowOptions["TOTAL"].NumberFormat = string.Empty;
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            var info = HorizontalReportRunner.Run(report, file);

            using (var workbook = new XLWorkbook(file))
            {
                // The sheet is named after the report's Description.
                var sheet = workbook.Worksheet("Sheet report");
                // info line merged across the four columns, header on rows 2-3, data from row 4
                Assert.Equal("Plan A", sheet.Cell(1, 1).GetString());
                Assert.Contains(sheet.MergedRanges, r => r.RangeAddress.ToString() == "A1:D1");
                Assert.Equal("Name", sheet.Cell(2, 1).GetString());
                Assert.Contains(sheet.MergedRanges, r => r.RangeAddress.ToString() == "A2:A3");
                Assert.True(sheet.Cell(2, 1).Style.Font.Bold);
                Assert.Equal(XLColor.LightGray, sheet.Cell(2, 4).Style.Fill.BackgroundColor);
                // The Hours width of 20 is applied as set, and SplitRow 3 freezes the info line
                // and both header rows.
                Assert.Equal(20, sheet.Column(2).Width, 3);
                Assert.Equal(3, sheet.SheetView.SplitRow);

                Assert.Equal("Design", sheet.Cell(4, 1).GetString());
                // The text format "@" keeps the leading zeros of "0012" instead of reading it as
                // the number 12.
                Assert.Equal("@", sheet.Cell(5, 1).Style.NumberFormat.Format);
                Assert.Equal("0012", sheet.Cell(5, 1).GetString());
                Assert.Equal(7.456, sheet.Cell(4, 2).GetDouble(), 3);
                Assert.Equal("#,##0.00", sheet.Cell(4, 2).Style.NumberFormat.Format);
                Assert.Equal(new DateTime(2024, 3, 5), sheet.Cell(4, 3).GetDateTime());
                // an empty number format stores the value rounded to a whole number
                Assert.Equal(4, sheet.Cell(5, 4).GetDouble());
                // a row with no value in a column leaves the cell empty
                Assert.True(sheet.Cell(5, 3).IsEmpty());
                // The auto-filter runs from the lower header row 3 to the last data row 5, across
                // all four columns.
                Assert.Equal("A3:D5", sheet.AutoFilter.Range.RangeAddress.ToString());
            }
            // These are the integer progress values in the order DoReport reported them.
            Assert.Equal(new[] { 0, 5, 90, 95 }, info.Progress);
        }

        [Fact]
        public void FunctionCellsBecomeFormulasAndUnknownSidsAreSkipped()
        {
            // Without info lines the header takes rows 1 and 2, so the two number rows land on
            // rows 3 and 4 and this SUM row on row 5.
            var sum = new ReportSheetCellSimpleFunction
            {
                Name = "SUM",
                Range = new CellRange { LeftColNumber = 2, LeftRowNumber = 3, RightColNumber = 2, RightRowNumber = 4 }
            };
            var report = new SheetReport
            {
                Rows = new[]
                {
                    Row(("HOURS", 1.5, XLDataType.Number), ("UNKNOWN", "x", XLDataType.Text)),
                    Row(("HOURS", 2.5, XLDataType.Number)),
                    Row(("HOURS", sum, XLDataType.Number)),
                }
            };
            report.RowOptions["HOURS"].NumberFormat = "0.0";
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            HorizontalReportRunner.Run(report, file);

            using (var workbook = new XLWorkbook(file))
            {
                var cell = workbook.Worksheet(1).Cell(5, 2);
                Assert.Equal("SUM(B3:B4)", cell.FormulaA1);
                // The formula evaluates to 1.5 + 2.5 = 4.0.
                Assert.Equal(4.0, cell.GetDouble(), 3);
                // UNKNOWN is not a column of the header, so its "x" is written nowhere.
                Assert.DoesNotContain(workbook.Worksheet(1).CellsUsed(), c => c.GetString() == "x");
            }
        }

        [Fact]
        public void AColumnWithNoWidthSetKeepsTheSheetDefaultWidth()
        {
            // NaN as the width means no width is set. With no info line, the single data row is
            // row 3 and DATE is column 3.
            var report = new SheetReport { DateWidth = double.NaN, Rows = new[] { Row(("DATE", new DateTime(2024, 3, 5), XLDataType.DateTime)) } };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            HorizontalReportRunner.Run(report, file);

            using (var workbook = new XLWorkbook(file))
            {
                var sheet = workbook.Worksheet(1);
                Assert.Equal(sheet.ColumnWidth, sheet.Column(3).Width, 3);
                Assert.Equal(new DateTime(2024, 3, 5), sheet.Cell(3, 3).GetDateTime());
            }
        }

        [Fact]
        public void ACancelledRunWritesNoFile()
        {
            var report = new SheetReport { CancelInPrepare = true, Rows = new[] { Row(("NAME", "a", XLDataType.Text)) } };
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");

            HorizontalReportRunner.Run(report, file);

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ExcelColumnNamesAreBijectiveBase26()
        {
            // Base 26 with no zero digit: 27 = 1*26 + 1 gives A then A, 52 = 1*26 + 26 gives A
            // then Z, and 0 has no letters.
            Assert.Equal("A", CellRange.GetExcelColumnName(1));
            Assert.Equal("Z", CellRange.GetExcelColumnName(26));
            Assert.Equal("AA", CellRange.GetExcelColumnName(27));
            Assert.Equal("AZ", CellRange.GetExcelColumnName(52));
            Assert.Equal(string.Empty, CellRange.GetExcelColumnName(0));
        }

        /// <summary>
        /// Each cell gets both its value and its own options object with the cell type, keyed by
        /// sid. A row holds only the sids given, so its other columns stay empty.
        /// </summary>
        private static ReportSheetRow Row(params (string Sid, object Value, XLDataType Type)[] cells)
        {
            var row = new ReportSheetRow { Data = new Dictionary<string, object>(), Options = new Dictionary<string, ReportSheetCellOptions>() };
            foreach (var cell in cells)
            {
                row.Data[cell.Sid] = cell.Value;
                row.Options[cell.Sid] = new ReportSheetCellOptions { CellType = cell.Type };
            }
            return row;
        }

        /// <summary>
        /// Four columns: Name, Hours, Date and a total column; header frozen, auto-filter on.
        /// Row options are shared per sid so a test can set a number format for a column.
        /// </summary>
        private class SheetReport : HorizontalReportBase
        {
            public IEnumerable<string> Info { get; set; }
            public IEnumerable<ReportSheetRow> Rows { get; set; }
            public bool CancelInPrepare { get; set; }
            /// <summary>
            /// The date column is 12 wide by default; a test sets NaN to leave the width unset.
            /// </summary>
            public double DateWidth { get; set; } = 12;
            /// <summary>
            /// Only the NumberFormat of these per-sid options reaches the rows; their cell types
            /// are not copied.
            /// </summary>
            public Dictionary<string, ReportSheetCellOptions> RowOptions { get; } = new Dictionary<string, ReportSheetCellOptions>
            {
                { "NAME", new ReportSheetCellOptions { CellType = XLDataType.Text } },
                { "HOURS", new ReportSheetCellOptions { CellType = XLDataType.Number } },
                { "DATE", new ReportSheetCellOptions { CellType = XLDataType.DateTime } },
                { "TOTAL", new ReportSheetCellOptions { CellType = XLDataType.Number } },
            };

            public override string Description => "Sheet report";
            public override object ReportView => null;

            protected override void PrepareData(IProgressReporter progressReporter, IReportInfo reportInfo, int progressStart, int progressEnd)
            {
                // The cancel comes first, but the method still builds columns and rows, so only
                // the reporter's cancel flag stops the file from being written.
                if (CancelInPrepare)
                {
                    progressReporter.Cancel();
                }
                var builder = new ReportSheetHeaderBuilder();
                // The order of these calls fixes the column numbers the tests use: Name 1, Hours
                // 2, Date 3, Total 4.
                builder.AddColumn("Name", "NAME", new ReportSheetCellOptions { IsBold = true, Width = 30 });
                builder.AddColumn("Hours", "HOURS", new ReportSheetCellOptions { Width = 20 });
                builder.AddColumn("Date", "DATE", new ReportSheetCellOptions { Width = DateWidth });
                builder.AddColumn("Total", "TOTAL", new ReportSheetCellOptions { Width = 12 });
                builder["TOTAL"].IsTotal = true;
                _columns = builder.GetResult().ToList();
                foreach (var row in Rows)
                {
                    // Copies only NumberFormat from the shared per-sid options into each row's own
                    // options; sids missing from RowOptions, such as UNKNOWN, are left as they
                    // are.
                    foreach (var sid in row.Options.Keys.ToList())
                    {
                        if (RowOptions.ContainsKey(sid))
                        {
                            row.Options[sid].NumberFormat = RowOptions[sid].NumberFormat;
                        }
                    }
                }
                // Hands the data to the protected fields DoReport writes from; Info stays null
                // when a test sets none.
                _rows = Rows;
                _infoStrings = Info;
                _isHeaderFreeze = true;
                _showAutoFilter = true;
            }
        }
    }

    /// <summary>
    /// Runs HorizontalReportBase's private DoReport (what Report hands to the progress window) on the calling thread.
    /// </summary>
    internal static class HorizontalReportRunner
    {
        public static RecordingInfo Run(HorizontalReportBase report, string fileName)
        {
            var info = new RecordingInfo();
            var reporter = new InlineReporter();
            // Looks the private instance method up by name; the argument array must match its
            // reporter, info and file name parameters in that order.
            var doReport = typeof(HorizontalReportBase).GetMethod("DoReport", BindingFlags.NonPublic | BindingFlags.Instance);
            try
            {
                doReport.Invoke(report, new object[] { reporter, info, fileName });
            }
            catch (TargetInvocationException exception)
            {
                // Unwraps the reflection wrapper so that a failing report surfaces its own
                // exception type.
                throw exception.InnerException;
            }
            return info;
        }

        internal class InlineReporter : IProgressReporter
        {
            public List<Exception> Errors { get; } = new List<Exception>();
            public bool HasErrors => Errors.Any();
            public bool IsCancel { get; private set; }
            public object Result { get; set; }
            public void Cancel() => IsCancel = true;
            /// <summary>
            /// Both Start overloads throw because the runner calls DoReport directly and never
            /// hands work to the reporter.
            /// </summary>
            public void Start(Action<IProgressReporter, IReportInfo> reportAction) => throw new NotSupportedException();
            public void Start<TArg>(Action<IProgressReporter, IReportInfo, TArg> reportAction, TArg argument) => throw new NotSupportedException();
        }

        internal class RecordingInfo : IReportInfo
        {
            public List<int> Progress { get; } = new List<int>();
            public bool IsCancel { get; set; }
            public bool IsIndeterminate { get; set; }
            /// <summary>
            /// Integer progress values are kept in call order for the progress assertion; text-only
            /// progress is ignored.
            /// </summary>
            public void ReportProgress(int completed) => Progress.Add(completed);
            public void ReportProgress(string info) { }
            public void ReportProgress(int completed, string info) => Progress.Add(completed);
        }
    }
}
