/*
 * Wraps an open spreadsheet package, exposing its tables and adding pictures to worksheets.
 * Dispose closes the wrapped document, so the wrapper owns it. Tables are gathered lazily from
 * every worksheet's table definition parts and cached after the first read. InsertImage makes sure
 * the worksheet has a drawings part and a Drawing reference in a schema-valid position. It then
 * stores the bitmap as a JPEG image part, scales it into the given bounds and appends a one-cell
 * anchor that points at that part. CreateFromTemplate needs no instance: it copies a template file
 * and turns the copy into an ordinary workbook.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelOpenXmlPlugin.Helpers;
using A = DocumentFormat.OpenXml.Drawing;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using DW = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using Drawing = DocumentFormat.OpenXml.Spreadsheet.Drawing;
using Table = DocumentFormat.OpenXml.Spreadsheet.Table;
using TableColumn = DocumentFormat.OpenXml.Spreadsheet.TableColumn;

namespace ExcelOpenXmlPlugin
{
    public class DocumentWrapper : IDisposable
    {
        private readonly SpreadsheetDocument _baseDocument;

        private readonly CellHelper _cellHelper;

        private SharedStringTable _sharedStringTable;

        private List<TableWrapper> _tables;

        /// <summary>
        /// Needs a shared string part, which is read both here and by the CellHelper constructor.
        /// </summary>
        public DocumentWrapper(SpreadsheetDocument document)
        {
            _baseDocument = document;
            _cellHelper = new CellHelper(_baseDocument.WorkbookPart.Workbook);

            _sharedStringTable = document.WorkbookPart.SharedStringTablePart.SharedStringTable;
        }

        public SpreadsheetDocument BaseDocument
        {
            get
            {
                return _baseDocument;
            }
        }

        /// <summary>
        /// The list is built on first access and reused afterwards, so tables added to the package
        /// later are not included. Order follows the worksheet parts, then each part's table
        /// definition parts.
        /// </summary>
        public IEnumerable<TableWrapper> Tables
        {
            get
            {
                if (_tables == null)
                {
                    _tables = new List<TableWrapper>();
                    foreach (var worksheet in BaseDocument.WorkbookPart.WorksheetParts)
                    {
                        foreach (var definitionPart in worksheet.TableDefinitionParts)
                        {
                            _tables.Add(
                                new TableWrapper(
                                    BaseDocument.WorkbookPart.Workbook,
                                    worksheet.Worksheet,
                                    definitionPart.Table));
                        }
                    }
                }

                return _tables;
            }
        }

        /// <summary>
        /// Overwrites newDocumentFileName if it already exists. Disposing the opened copy at the
        /// end of the using block saves the type change.
        /// </summary>
        public static void CreateFromTemplate(string template, string newDocumentFileName)
        {
            File.Copy(template, newDocumentFileName, true);

            // Make the copy of the document a document, not a template:
            using (var document = SpreadsheetDocument.Open(newDocumentFileName, true))
            {
                document.ChangeDocumentType(SpreadsheetDocumentType.Workbook);
            }
        }
        
        /// <summary>
        /// colNumber and rowNumber are 1-based. The bounds and offsets pass through
        /// ImagePositioningEMU, and its values are used directly as the anchor's extent and marker
        /// offsets. Each call adds a new image part and a new anchor, even for a bitmap that was
        /// inserted before.
        /// </summary>
        public void InsertImage(
                    WorksheetPart worksheetPart, 
                    Bitmap bitmap, 
                    int colNumber, int rowNumber, 
                    int maxWidth, int maxHeight, 
                    int offsetX = 0, int offsetY = 0)
        {
            var drawingsPart = worksheetPart.DrawingsPart;
            if (drawingsPart == null)
            {
                drawingsPart = worksheetPart.AddNewPart<DrawingsPart>();
            }

            // Worksheet children follow a fixed schema order. In that order, drawing comes before
            // legacy drawings, pictures, OLE objects, controls, web publish items, table parts and
            // the extension list. Inserting before the first of these that is present keeps the
            // worksheet valid; when none is present, the drawing goes last.
            if (!worksheetPart.Worksheet.ChildElements.OfType<Drawing>().Any())
            {
                var worksheet = worksheetPart.Worksheet;
                var drawing = new Drawing { Id = worksheetPart.GetIdOfPart(drawingsPart) };
                var successor = worksheet.ChildElements.FirstOrDefault(e =>
                    e is LegacyDrawing || e is LegacyDrawingHeaderFooter
                    || e is DocumentFormat.OpenXml.Spreadsheet.Picture || e is OleObjects
                    || e is DocumentFormat.OpenXml.Spreadsheet.Controls || e is WebPublishItems
                    || e is TableParts || e is WorksheetExtensionList);
                if (successor != null)
                {
                    worksheet.InsertBefore(drawing, successor);
                }
                else
                {
                    worksheet.AppendChild(drawing);
                }
            }

            if (drawingsPart.WorksheetDrawing == null)
            {
                drawingsPart.WorksheetDrawing = new DW.WorksheetDrawing();
            }

            var worksheetDrawing = drawingsPart.WorksheetDrawing;
            // The part is typed as JPEG to match the format the bitmap is saved in below.
            var imagePart = drawingsPart.AddImagePart(ImagePartType.Jpeg);

            using (var stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                // Rewinds after writing so that FeedData reads the encoded image from its start.
                // Without this, the stream sits at its end and nothing is copied.
                stream.Position = 0;

                imagePart.FeedData(stream);
            }

            var positioning = new ImagePositioningEMU(bitmap, maxWidth, maxHeight, offsetX, offsetY);
            var width = positioning.Width;
            var height = positioning.Height;
            // When either dimension exceeds its bound, both are divided by the larger of the two
            // ratios, which keeps the aspect ratio. For example, 2000×1000 within 1000×1000 gives
            // ratios 2 and 1, so the result is 1000×500. Images already within bounds are not
            // enlarged.
            if (height > positioning.MaxHeight || width > positioning.MaxWidth)
            {
                var coefY = (double)width / positioning.MaxWidth;
                var coefX = (double)height / positioning.MaxHeight;
                var coef = Math.Max(coefY, coefX);

                width = (int)(width / coef);
                height = (int)(height / coef);
            }

            var offsetXEMU = positioning.OffsetX;
            var offsetYEMU = positioning.OffsetY;

            // Uses the highest existing drawing-properties id plus one, or 1 for an empty drawing,
            // so ids stay unique within this drawing.
            uint imageId = (uint)(worksheetDrawing.Descendants<DW.NonVisualDrawingProperties>().Any()
                ? (worksheetDrawing.Descendants<DW.NonVisualDrawingProperties>()).Max(p => p.Id.Value) + 1
                : 1);
            // Define the reference of the image.
            var image =
                 new DW.OneCellAnchor(
                     new DW.FromMarker
                     {
                         ColumnId = new DW.ColumnId((colNumber - 1).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                         RowId = new DW.RowId((rowNumber - 1).ToString(System.Globalization.CultureInfo.InvariantCulture)),
                         ColumnOffset = new DW.ColumnOffset(offsetXEMU.ToString(System.Globalization.CultureInfo.InvariantCulture)),
                         RowOffset = new DW.RowOffset(offsetYEMU.ToString(System.Globalization.CultureInfo.InvariantCulture))
                     },
                         new DW.Extent
                         {
                             // Using cx and cy measured in EMU
                             Cx = width,
                             Cy = height
                         },
                         new DW.Picture(
                             new DW.NonVisualPictureProperties(
                                 new DW.NonVisualDrawingProperties
                                 {
                                     Id = imageId,
                                     Name = "Picture " + imageId
                                 },
                                 new DW.NonVisualPictureDrawingProperties(
                                     new A.PictureLocks
                                     {
                                         // locked aspect
                                         NoChangeAspect = true
                                     })
                             ),
                                 new DW.BlipFill(
                                     new A.Blip
                                     {
                                         // reference an image that we have inserted previously
                                         CompressionState = A.BlipCompressionValues.Print,
                                         Embed = drawingsPart.GetIdOfPart(imagePart)
                                     },
                                     new A.Stretch(
                                         new A.FillRectangle())
                                 ),
                                 new DW.ShapeProperties(
                                     new A.PresetGeometry
                                     {
                                         Preset = A.ShapeTypeValues.Rectangle
                                     })
                         ),
                     new DW.ClientData()
                 );
            // The anchor's FromMarker is zero-based, hence colNumber - 1 and rowNumber - 1: column
            // 3, row 2 anchors at ColumnId 2, RowId 1. Numbers are written with the invariant
            // culture so the XML does not vary by locale. The picture's name reuses its id.
            worksheetDrawing.AppendChild(image);
        }

        /// <summary>
        /// Finds the row whose RowIndex equals rowIndex in the sheet at the given zero-based
        /// position. Any exception, including First finding no match, yields null.
        /// </summary>
        private Row GetRow(int sheetIndex, int rowIndex)
        {
            var sheetData = GetWorksheetPart(_baseDocument.WorkbookPart, sheetIndex).Worksheet.GetFirstChild<SheetData>();
            try
            {
                return sheetData.Elements<Row>().First(row => row.RowIndex.Value == rowIndex);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The index is a zero-based position in the package's enumeration of worksheet parts.
        /// </summary>
        private static WorksheetPart GetWorksheetPart(WorkbookPart workbookPart, int sheetIndex)
        {
            return workbookPart.WorksheetParts.ElementAt(sheetIndex);
        }


        /// <summary>
        /// Disposes the wrapped SpreadsheetDocument, so neither it nor this wrapper can be used
        /// afterwards.
        /// </summary>
        public void Dispose()
        {
            _baseDocument.Dispose();
        }
    }
}
