/*
 * Builds an .xlsx report from an .xltx template and the plugin's DataForOutput data.
 * InitializeApplication copies the template to a new result file and opens it in _documentWrapper.
 * ParseTemplate flattens the data into _prepareTagAndValue and expands each table to fit its array
 * data. ReplaceAllTag then fills the tables and substitutes tags in shared strings and chart text.
 * Save disposes the wrapper, and Show opens the file. Each step reads state set by the one before,
 * so the code needs them in this order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.Common;
using Elvedex.Specificator.PluginBase;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using ExcelOpenXmlPlugin.Extensions;

namespace ExcelOpenXmlPlugin
{
    /// <summary>
    /// Registered under a display name and the template extension, while Extension gives the
    /// extension of the result file.
    /// </summary>
    [Plugin("MS Excel OpenXml", "xltx")]
    public class ExcelOpenXml : PluginBase
    {
        /// <summary>
        /// Created in InitializeApplication and disposed in Save, or in ReplaceAllTag when
        /// replacement fails.
        /// </summary>
        private DocumentWrapper _documentWrapper;

// ReSharper disable InconsistentNaming
        private Dictionary<string, object> _prepareTagAndValue;
// ReSharper restore InconsistentNaming

        public override string Extension { get { return ".xlsx"; } }

        /// <summary>
        /// Returns the row width of a jagged array, or the length of a one-dimensional array. For
        /// example, 3 rows of 5 give 5, [a,b,c] gives 3, an empty array gives 0, and a non-array
        /// value gives 0.
        /// </summary>
        public int CountAddRow(string nameTag)
        {
            var obj = DataForOutput[nameTag] as Array;

            if (obj != null)
            {
                var row = obj.Length == 0 ? null : obj.GetValue(0) as Array;
                return row == null ? obj.Length : row.Length;
            }

            return 0;
        }

        protected override void InitializeApplication(bool show)
        {
            try
            {
                if (String.IsNullOrEmpty(TargetPath)) throw new Exception("Отсутствует путь для создания файла.");
                if (String.IsNullOrEmpty(TargetFileName)) throw new Exception("Отсутствует имя выходного файла.");  

                var outputPath = Path.Combine(TargetPath, TargetFileName);
                if (String.IsNullOrEmpty(outputPath)) throw new Exception("Ошибка при комбинации выходного пути и имени файла.");

                // TemplateFile is used without an extension, so ".xltx" is appended here.
                var templateFile = TemplateFile + ".xltx";
                if (!File.Exists(templateFile))
                    throw new Exception(string.Format("Отсутствует шаблон с указанным именем {0}.", Path.GetFileName(templateFile)));               

                // NextAvailableFileName is expected to pick a free name, so an existing report is
                // not overwritten.
                ResultFileName = PathWorker.NextAvailableFileName(outputPath + Extension);

                DocumentWrapper.CreateFromTemplate(templateFile, ResultFileName);
                _documentWrapper = new DocumentWrapper(SpreadsheetDocument.Open(ResultFileName, true));
            }
            catch (Exception e)
            {
                // Every failure above, including the validation messages, reaches the caller
                // wrapped under one message, with the cause kept as the inner exception.
                throw new Exception("Ошибка при открытии документа.", e);
            }           
        }

        protected override void ParseTemplate()
        {
            ReportProgress(-1, "Формирование шаблона");

            // Tags must be flattened first, because Fill and GetTagValues later read
            // _prepareTagAndValue.
            PrepareAllTags();
            ParseTables();
        }

        private void ParseTables()
        {
            // Tells a table how far to expand. Dimension 0 is the outer length, and any other
            // dimension is the length of the first inner array. A 4×3 jagged array gives 4 and 3.
            // A one-dimensional array gives 0 for dimension 1, as do missing keys and non-array
            // values.
            Func<string, int, int> tagValueResolver = (name, dim) => 
            {
                if (!DataForOutput.ContainsKey(name))
                    return 0;
                var value = DataForOutput[name] as Array;                
                if (value != null)
                {                    
                    if (dim == 0)
                        return value.Length;
                    var array = value.Length == 0 ? null : value.GetValue(0) as Array;
                    return array == null ? 0 : array.Length;
                }
                return 0;
            };
            var tables = _documentWrapper.Tables.ToArray();
            for (var i = 0; i < tables.Length; i++)
            {
                var table = tables[i];
                ReportProgress(0, string.Format("Обработка таблиц ({0}/{1})", i + 1, tables.Length));
                table.ExpandExternal(tagValueResolver, ReportInfo);
            }
        }

        /// <summary>
        /// Flattens arrays into indexed tag names. Key "Items" holding [[a,b],[c]] becomes
        /// Items[0][0], Items[0][1] and Items[1][0]. Array elements are stored as strings, while
        /// scalar values keep their original object, which is how a Bitmap reaches ReplaceTag. Null
        /// keys, null values and empty arrays are skipped. IsCancel stops the loops early. A
        /// duplicate generated name makes Add throw.
        /// </summary>
        protected void PrepareAllTags()
        {
            try
            {
                _prepareTagAndValue = new Dictionary<string, object>();

                foreach (var keyValue in DataForOutput)
                {
                    if (keyValue.Key == null || keyValue.Value == null) continue;

                    if (keyValue.Value is Array)
                    {
                        var array = (Array)keyValue.Value;
                        var row = array.Length;
                        if (row == 0) continue;
                        // Only the first element decides the shape, so every later element of a
                        // two-dimensional array is cast to Array as well.
                        if (array.GetValue(0) is Array)           //если двумерный массив
                        {
                            for (var r = 0; r < row && !IsCancel; r++)
                                for (var c = 0; c < ((Array)array.GetValue(r)).Length && !IsCancel; c++)
                                {
                                    var nameTag = keyValue.Key + String.Format("[{0}][{1}]", r, c);
                                    _prepareTagAndValue.Add(nameTag, ((Array)array.GetValue(r)).GetValue(c).ToString());
                                }                                
                        }
                        else                                      //если одномерный массив
                        {
                            for (var r = 0; r < row && !IsCancel; r++)
                            {
                                var nameTag = keyValue.Key + String.Format("[{0}]", r);
                                _prepareTagAndValue.Add(nameTag, array.GetValue(r).ToString());
                            }
                        }
                    }
                    else                                    //если одно значение                       
                        _prepareTagAndValue.Add(keyValue.Key, keyValue.Value);
                    
                }
            }
            catch
            {
                // The original exception is not attached, so only this message reaches the caller.
                throw new Exception("Ошибка при подготовке словаря тегов и значений.");
            }
        }

        protected override void ReplaceAllTag()
        {
            try
            {
                foreach (var table in _documentWrapper.Tables)
                {
                    // Tables are filled before the free-text replacement, so table cells get their
                    // values from Fill.
                    table.Fill(_prepareTagAndValue);
                }
                ReplaceTag();                
            }
            catch (Exception e)
            {
                // The wrapper is disposed before rethrowing, so the partly filled file is
                // released.
                _documentWrapper.Dispose();
                throw new Exception("Ошибка при переименовании тегов в таблице и в тексте", e);
            }
        }

        protected override void ReplaceTag(string tag, string value)
        {
            // ignored
        }

        protected override void Save(string fileName)
        {
            try
            {                         
                // The result file already exists from InitializeApplication, so saving consists
                // only of disposing the wrapper.
                _documentWrapper.Dispose();
            }
            catch
            {
                throw new Exception("Ошибка при закрытии документа.");
            }
        }

        protected override void Show(bool show)
        {
            if (ShowWhenDone)
            {
                try
                {
                    // UseShellExecute makes the shell open the file with the application
                    // associated with .xlsx.
                    Process.Start(
                            new ProcessStartInfo
                            {
                                FileName = this.ResultFileName,
                                UseShellExecute = true
                            });
                }
                catch
                {
                    throw new Exception("Не удалось открыть файл.");
                }
            }            
        }

        /// <summary>
        /// Reformats only values that parse as a double under the current culture. For example,
        /// 3.14159 with format "0.00" becomes "3.14", using the current culture's decimal
        /// separator. Non-numeric values, or an empty format, are returned unchanged.
        /// </summary>
        private object SetFormat(string format, object value)
        {
            double number;
            var isNumber = double.TryParse(value.ToString(), out number);
            if (format.Length > 0 && isNumber)
            {
                value = number.ToString(format);
            }
            return value;
        }

        private void ReplaceTag()
        {
            var baseDocument = _documentWrapper.BaseDocument;
            SharedStringTablePart sharedStringTablePart;
            if (baseDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().Any())
            {
                sharedStringTablePart = baseDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().First();
            }
            else
            {
                // A workbook without a shared string table cannot be processed, and the resulting
                // exception is wrapped by ReplaceAllTag.
                throw new Exception();
            }

            if (sharedStringTablePart.SharedStringTable == null)
                sharedStringTablePart.SharedStringTable = new DocumentFormat.OpenXml.Spreadsheet.SharedStringTable();

            for (var index = 0; index < sharedStringTablePart.SharedStringTable.Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ToArray().Length; index++)
            {
                var item = sharedStringTablePart.SharedStringTable.Elements<DocumentFormat.OpenXml.Spreadsheet.SharedStringItem>().ToArray()[index];
                // A shared-string cell stores the item's position in its CellValue, so the index
                // written as invariant text identifies the cells that show this item.
                var itemId = index.ToString(System.Globalization.CultureInfo.InvariantCulture);
                var text = item.InnerText;
                foreach (var tag in GetTagValues(text))
                {
                    // A Bitmap value is not written into the text. Instead, the image is inserted
                    // at every cell in every worksheet that shows this shared string.
                    if (tag.Value is Bitmap)
                    {
                        foreach (var worksheetPart in _documentWrapper.BaseDocument.WorkbookPart.WorksheetParts)
                        {
                            foreach (var cell in worksheetPart.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().Where(cell => cell.DataType != null && cell.DataType.Value == DocumentFormat.OpenXml.Spreadsheet.CellValues.SharedString && cell.CellValue.Text == itemId))
                            {
                                var columnIndex = CellHelper.GetColumnIndex(cell.GetColumn());
                                _documentWrapper.InsertImage(worksheetPart, tag.Value as Bitmap, columnIndex, CellHelper.GetRowIndex(cell), 10000, 10000);
                            }
                        }
                    }
                    else
                    {
                        if (item.InnerXml != null)
                            item.InnerXml = item.InnerXml.Replace(tag.Key, System.Security.SecurityElement.Escape(tag.Value.ToString()));
                    }                    
                }
            }
            
            // Chart titles and labels live in chart parts rather than the shared string table, so
            // their text runs are handled separately.
            foreach (var r in _documentWrapper.BaseDocument.WorkbookPart.GetPartsOfType<WorksheetPart>()
                    .Select(x => x.DrawingsPart)
                    .Where(part => part != null).SelectMany(x => x.ChartParts.SelectMany(part => part.ChartSpace.Descendants<DocumentFormat.OpenXml.Drawing.Text>())))
            {
                var text = r.Text;
                var tags = GetTagValues(text);
                // Text is set as plain text here, so no XML escaping is applied.
                r.Text = tags.Aggregate(text, (s, tag) => s.Replace(tag.Key, tag.Value.ToString()));
            }
        }

        /// <summary>
        /// Maps each full tag found in the string to its value, keyed by the full tag text. A tag
        /// repeated in the text is resolved once, while the same name with different formats gives
        /// separate entries. Tags whose names have no prepared value are left out and so stay in
        /// the text.
        /// </summary>
        private Dictionary<string, object> GetTagValues(string inputString)
        {
            var matchRes = TagsHelper.TagFull.Matches(inputString).Cast<Match>();
            var tagValues = new Dictionary<string, object>();
            foreach (var item in matchRes)
            {
                var fullTag = item.Value;
                var tagName = TagsHelper.TagNameFull.Match(fullTag).Value;
                var format = TagsHelper.TagFormatting.Match(fullTag).Value;

                if (_prepareTagAndValue.ContainsKey(tagName) && !tagValues.ContainsKey(fullTag))
                {
                    var value = _prepareTagAndValue[tagName];
                    if (!String.IsNullOrEmpty(format))
                    {
                        //значит есть форматирование, вырезаем ':'
                        format = format.Substring(1);
                        value = SetFormat(format, value);
                    }
                    tagValues.Add(fullTag, value);
                }                         
            }
            return tagValues;
        }
    }
}
