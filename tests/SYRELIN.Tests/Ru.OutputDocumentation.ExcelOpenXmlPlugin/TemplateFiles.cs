/*
 * Builds minimal OpenXML templates for the output plug-ins and reads their results back.
 * CreateExcelTemplate writes a one-sheet .xltx with a table whose data row holds array tags, plus
 * loose tags beside and below it. CreateWordTemplate writes a .dotx with the same tags, one of
 * them split across runs. ReadExcelCell and ReadWordLines return the text the tests compare, and
 * NewFolder gives each test its own empty temp folder.
 */
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace SYRELIN.Tests.OutputDocumentation
{
    /// <summary>
    /// Small .xltx / .dotx templates for the output plug-ins, and readers of their results.
    /// </summary>
    internal static class TemplateFiles
    {
        /// <summary>
        /// Sheet1: table "Items" A1:B2 (header Name/Price, row 2 "#{ITEMS[D]}" "#{PRICES[D]}"),
        /// D1 "#{TITLE}", D2 "#{TOTAL:F1}", A3 "#{MISSING}" below the table.
        /// </summary>
        public static void CreateExcelTemplate(string path)
        {
            // Each SharedCell index below points into this array by position, so reordering it
            // changes which text every cell shows. For example, index 4 is "#{TITLE}" in D1.
            var strings = new[] { "Name", "Price", "#{ITEMS[D]}", "#{PRICES[D]}", "#{TITLE}", "#{TOTAL:F1}", "#{MISSING}" };
            // The template document type makes the package an .xltx. Disposing the document saves
            // all the parts built inside this block.
            using (var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Template))
            {
                var workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                workbookPart.AddNewPart<SharedStringTablePart>().SharedStringTable =
                    new SharedStringTable(strings.Select(s => new SharedStringItem(new Text(s))));
                var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                worksheetPart.Worksheet = new Worksheet(new SheetData(
                    new Row(SharedCell("A1", 0), SharedCell("B1", 1), SharedCell("D1", 4)) { RowIndex = 1 },
                    new Row(SharedCell("A2", 2), SharedCell("B2", 3), SharedCell("D2", 5)) { RowIndex = 2 },
                    new Row(SharedCell("A3", 6)) { RowIndex = 3 }));
                var tablePart = worksheetPart.AddNewPart<TableDefinitionPart>();
                // The table covers a header row and a single tag row. Both Count and the column
                // list must match the two columns.
                tablePart.Table = new Table(
                    new AutoFilter { Reference = "A1:B2" },
                    new TableColumns(new TableColumn { Id = 1, Name = "Name" }, new TableColumn { Id = 2, Name = "Price" }) { Count = 2 })
                {
                    Id = 1, Name = "Items", DisplayName = "Items", Reference = "A1:B2"
                };
                // The table is linked through the relationship id of its part. It is appended
                // after SheetData, where the schema places tableParts.
                worksheetPart.Worksheet.Append(new TableParts(new TablePart { Id = worksheetPart.GetIdOfPart(tablePart) }) { Count = 1 });
                // The sheet entry points at the worksheet part by relationship id. Without it the
                // workbook lists no sheet.
                workbookPart.Workbook.AppendChild(new Sheets(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" }));
            }
        }

        /// <summary>
        /// The text a cell shows: shared, inline or plain value; null when the cell is absent.
        /// </summary>
        public static string ReadExcelCell(string path, string reference)
        {
            using (var document = SpreadsheetDocument.Open(path, false))
            {
                var workbookPart = document.WorkbookPart;
                // Only the first worksheet part is searched, which matches the single-sheet
                // templates here.
                var cell = workbookPart.WorksheetParts.First().Worksheet.Descendants<Cell>().FirstOrDefault(c => c.CellReference == reference);
                if (cell == null)
                {
                    return null;
                }
                if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                {
                    // A shared-string cell stores an index into the shared string table, and that
                    // index is resolved here to the item's text.
                    return workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
                }
                if (cell.DataType != null && cell.DataType.Value == CellValues.InlineString)
                {
                    return cell.InlineString.InnerText;
                }
                // For numbers and plain values, the stored text is returned unformatted, for
                // example "10" for a price.
                return cell.CellValue.Text;
            }
        }

        /// <summary>
        /// Body: "Title: #{TITLE}" split over two runs, "#{MISSING}", "#{EMPTY}", then a table with a
        /// header row (Name, Price) and the row "#{ITEMS[D]}" "#{PRICES[D]}".
        /// </summary>
        public static void CreateWordTemplate(string path)
        {
            using (var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Template))
            {
                var mainPart = document.AddMainDocumentPart();
                mainPart.Document = new W.Document(new W.Body(
                    new W.Paragraph(new W.Run(new W.Text("Title: #{TI")), new W.Run(new W.Text("TLE}"))),
                    WordParagraph("#{MISSING}"),
                    WordParagraph("#{EMPTY}"),
                    new W.Table(
                        new W.TableRow(WordCell("Name"), WordCell("Price")),
                        new W.TableRow(WordCell("#{ITEMS[D]}"), WordCell("#{PRICES[D]}")))));
            }
        }

        /// <summary>
        /// Paragraphs outside tables, then one line per table row with the cell texts joined by '|'.
        /// </summary>
        public static string[] ReadWordLines(string path)
        {
            using (var document = WordprocessingDocument.Open(path, false))
            {
                var body = document.MainDocumentPart.Document.Body;
                // Elements takes only paragraphs that are direct children of the body, so text
                // inside the table is not counted twice. All paragraphs come first and all table
                // rows after them, wherever they stand in the body.
                return body.Elements<W.Paragraph>().Select(p => p.InnerText)
                    .Concat(body.Descendants<W.TableRow>().Select(r => string.Join("|", r.Elements<W.TableCell>().Select(c => c.InnerText))))
                    .ToArray();
            }
        }

        public static string NewFolder()
        {
            // A random name under the temp path keeps each test's output apart. The folder is not
            // deleted afterwards.
            var folder = Path.Combine(Path.GetTempPath(), "syrelin-out-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        private static Cell SharedCell(string reference, int index)
        {
            // The value is a position in the shared string table, not the text itself.
            return new Cell { CellReference = reference, DataType = CellValues.SharedString, CellValue = new CellValue(index.ToString()) };
        }

        private static W.Paragraph WordParagraph(string text)
        {
            return new W.Paragraph(new W.Run(new W.Text(text)));
        }

        private static W.TableCell WordCell(string text)
        {
            // Each cell wraps its text in a paragraph, since an OpenXML table cell must contain at
            // least one paragraph.
            return new W.TableCell(WordParagraph(text));
        }
    }
}
