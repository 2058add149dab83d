/*
 * Fills a .docx copy of a .dotx template with values from DataForOutput by replacing tags in table
 * cells and paragraphs. InitializeApplication copies the template to a result file and opens it
 * into _documentWrapper, which every later step uses. ParseTemplate flattens DataForOutput into
 * _prepareTagAndValue through PrepareAllTags, then expands each table with a callback that reports
 * array lengths. ReplaceAllTag walks every table cell and then every paragraph, and each tag found
 * is looked up in that flattened map, so it needs ParseTemplate to have run first. Save disposes
 * the wrapper, and Show opens the result through the shell.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elvedex.Common;
using Elvedex.Specificator.PluginBase;
using Elvedex.Specificator.PluginBase.Events;

namespace WordOpenXmlPlugin
{
  [PluginAttribute("MS Word OpenXml", "dotx")]
  public class WordOpenXml : PluginBase
  {
    /// <summary>
    /// Created in InitializeApplication; disposed by Save and also before rethrowing in
    /// PrepareAllTags and ReplaceAllTag.
    /// </summary>
    private DocumentWrapper _documentWrapper;
    /// <summary>
    /// Maps indexed tag names such as "M[2]" or "M[1][3]" and plain scalar names to their string
    /// values; rebuilt on each PrepareAllTags call.
    /// </summary>
    private Dictionary<string, string> _prepareTagAndValue;

    public override string Extension => ".docx";

    /// <summary>
    /// Strips the index from the tag and returns the array length for that base name, e.g.
    /// "Items[3]" becomes "Items", giving 5 for a five-element array; a missing key or a non-array
    /// value gives 0.
    /// </summary>
    public int GetCoutRows(string tag)
    {
      var tagName = GetTagName(tag);

      var dataForOutput = DataForOutput;
      if (dataForOutput.ContainsKey(tagName))
      {
        var temp = dataForOutput[tagName];

        if (temp is Array)
        {
          return (temp as Array).Length;
        }
      }

      return 0;
    }

    #region Protected

    /// <summary>
    /// Every check throws, and the outer catch wraps any failure, including these, in one exception
    /// that keeps the cause as inner.
    /// </summary>
    protected override void InitializeApplication(bool show)
    {
      try
      {
        if (string.IsNullOrEmpty(TargetPath))
        {
          throw new Exception("Отсутствует путь для создания файла.");
        }

        if (string.IsNullOrEmpty(TargetFileName))
        {
          throw new Exception("Отсутствует имя выходного файла.");
        }

        var outputFile = Path.Combine(TargetPath, TargetFileName);

        if (string.IsNullOrEmpty(outputFile))
        {
          throw new Exception("Ошибка при комбинации выходного пути и имени файла.");
        }

        // TemplateFile is held without its extension, so ".dotx" is appended here.
        var templatePath = $"{TemplateFile}.dotx";
        if (!File.Exists(templatePath))
        {
          throw new Exception($"Отсутствует шаблон с указанным именем {Path.GetFileName(templatePath)}.");
        }

        // The name returned here is used both for the copy and for opening, and later by Show.
        ResultFileName = PathWorker.NextAvailableFileName(outputFile + Extension);

        // The template must be materialised as the result file before it can be opened read-write
        // below.
        DocumentWrapper.CreateFromTemplate(templatePath, ResultFileName);

        _documentWrapper = new DocumentWrapper(WordprocessingDocument.Open(ResultFileName, true));
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка при открытии документа.", ex);
      }
    }

    protected override void ParseTemplate()
    {
      try
      {
        ReportProgress(-1, "Формирование шаблона");

        PrepareAllTags();
        // Row-count callback for table expansion: with dim1 == 0 it returns the top-level length;
        // otherwise the first element must be an array and the length of the inner array at index
        // dim2 is returned. For "M" with 3 rows of 4: (M,0,x) gives 3, (M,1,2) gives 4.
        Func<string, int, int, int> getCoutRow = (name, dim1, dim2) =>
        {
          if (!DataForOutput.ContainsKey(name))
          {
            return 0;
          }

          var temp = DataForOutput[name];

          if (temp is Array)
          {
            if (dim1 == 0)
            {
              return (temp as Array).Length;
            }

            var dim1Value = (temp as Array).GetValue(0);
            if (!(dim1Value is Array))
            {
              return 0;
            }

            return ((temp as Array).GetValue(dim2) as Array).Length;
          }

          return 0;
        };

        // Each table is expanded external, then right, then nested, all sharing the same callback.
        foreach (var item in _documentWrapper.Tables)
        {
          item.ExpandExternal(getCoutRow);
          item.ExpandRight(getCoutRow);
          item.ExpandNested(getCoutRow);
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка при подготовки данных.", ex);
      }
    }

    protected void PrepareAllTags()
    {
      try
      {
        _prepareTagAndValue = new Dictionary<string, string>();

        foreach (var item in DataForOutput)
        {
          // Null keys or values add nothing, so their tags find no entry and stay in the document
          // text.
          if (item.Key == null || item.Value == null)
          {
            continue;
          }

          if (item.Value is Array)
          {
            var value = item.Value as Array;

            var arrayLength = value.Length;
            // Empty arrays add no keys; ReplaceTag later blanks their unindexed tags through
            // CheckArrayNull.
            if (arrayLength == 0)
            {
              continue;
            }

            // Only the first element decides whether the whole array is treated as
            // two-dimensional.
            if (value.GetValue(0) is Array)
            {
              for (var i = 0; i < arrayLength && !IsCancel; i++)
              {
                for (var j = 0; j < (value.GetValue(i) as Array).Length && !IsCancel; j++)
                {
                  // Builds keys like "M[1][2]" for row 1, column 2.
                  var key = item.Key + string.Format("[{0}][{1}]", i, j);
                  var elementValue = (value.GetValue(i) as Array).GetValue(j).ToString();
                  // A collision, such as a scalar key "A[0]" next to an array "A", aborts the
                  // whole preparation.
                  if (_prepareTagAndValue.ContainsKey(key))
                  {
                    throw new Exception(string.Format("Ошибк при подготовки двумерного массива.\nДобавляемый тег {0} уже есть в словаре", key));
                  }

                  _prepareTagAndValue.Add(key, elementValue);
                }
              }
            }
            else
            {
              for (var i = 0; i < arrayLength && !IsCancel; i++)
              {
                var key = item.Key + string.Format("[{0}]", i);

                if (_prepareTagAndValue.ContainsKey(key))
                {
                  throw new Exception(string.Format("Ошибк при подготовки одномерного массива.\nДобавляемый тег {0} уже есть в словаре", key));
                }

                _prepareTagAndValue.Add(key, value.GetValue(i).ToString());
              }
            }
          }
          else
          {
            if (_prepareTagAndValue.ContainsKey(item.Key))
            {
              throw new Exception(string.Format("Ошибк добавляемый тег {0} уже есть в словаре", item.Key));
            }

            _prepareTagAndValue.Add(item.Key, item.Value.ToString());
          }
        }
      }
      catch (Exception ex)
      {
        _documentWrapper.Dispose();

        throw new Exception("Ошибка при подготовке словаря тегов и значений.", ex);
      }
    }

    protected override void ReplaceAllTag()
    {
      try
      {
        // The progress share is divided by the table, row and cell counts using integer arithmetic
        // and added to i after each cell.
        var progress = 100;
        var i = 0;

        var tableCount = _documentWrapper.Tables.Count;
        for (var iTable = 0; iTable < tableCount; iTable++)
        {
          progress = progress / _documentWrapper.Tables.Count;

          var currentTable = _documentWrapper.Tables[iTable];

          var rowCount = currentTable.Rows.Count();
          // Rows are listed once so they can be indexed by iRow while their cells are replaced.
          var rows = currentTable.Rows.ToList();
          for (var iRow = 0; iRow < rowCount; iRow++)
          {
            progress = progress / rowCount;

            var cellCount = rows[iRow].Cells.Count();
            for (var iCell = 0; iCell < cellCount; iCell++)
            {
              // The row and cell indexes are forwarded to the TableCellComplited event raised in
              // ReplaceTagInCell.
              ReplaceTag(rows[iRow][iCell], null, iRow, iCell);

              progress = progress / cellCount;
              i += progress;

              ReportProgress(i, string.Format("Замена тегов в таблице {0}/{1}, строка {2}/{3} ", iTable + 1, tableCount, iRow + 1, rowCount));
            }
          }
        }

        ReportProgress(100);

        i = 0;

        var progressParagraph = 0;
        var paragraphCount = _documentWrapper.Paragraphs.Count;
        for (var iParagraph = 0; iParagraph < paragraphCount; iParagraph++)
        {
          var paragraph = _documentWrapper.Paragraphs[iParagraph];

          ReplaceTag(null, paragraph);

          // Integer share per paragraph, e.g. 3 paragraphs give 33 each, so 99 is reached before
          // the final 100 report.
          progressParagraph = 100 / paragraphCount;
          i += progressParagraph;

          ReportProgress(i, string.Format("Замена тегов в не таблиц, параграф {0}/{1}", iParagraph + 1, paragraphCount));
        }

        ReportProgress(100);
      }
      catch (Exception ex)
      {
        _documentWrapper.Dispose();

        throw new Exception("Ошибка при переименовании тегов в таблице и в тексте", ex);
      }
    }

    /// <summary>
    /// Tag replacement happens in the cell/paragraph overload below instead.
    /// </summary>
    protected override void ReplaceTag(string tag, string value)
    {
    }

    /// <summary>
    /// Reads the cell or paragraph text, finds every full tag, and resolves each tag name through
    /// _prepareTagAndValue. An unknown name is blanked only when it names an empty array, and
    /// otherwise left untouched. The value is then formatted and written back into the cell or
    /// paragraph.
    /// </summary>
    protected void ReplaceTag(TableCell cell = null, Paragraph paragraph = null, int row = 0, int column = 0)
    {
      try
      {
        string text;
        bool isTableCell;
        if (cell != null)
        {
          text = cell.GetText();
          isTableCell = true;
        }
        else if (paragraph != null)
        {
          text = paragraph.InnerText;
          isTableCell = false;
        }
        else
        {
          return;
        }

        var m = TagsHelper.TagFull.Matches(text);

        if (m.Count > 0)
        {
          foreach (var match in m)
          {
            var fullTag = match.ToString();
            var tag = TagsHelper.TagNameFull.Match(fullTag).Value;
            // Group 2 holds the numeric format string; it is empty when the tag carries none.
            var formatting = TagsHelper.TagFormatting.Match(fullTag).Groups[2].Value;

            string value;
            if (_prepareTagAndValue.ContainsKey(tag))
            {
              value = _prepareTagAndValue[tag];
            }
            else
            {
              // The tag is checked as written, so only a tag without an index can match an empty
              // array.
              if (!CheckArrayNull(tag))
              {
                continue;
              }
              else
              {
                value = string.Empty;
              }
            }

            value = SetFormat(formatting, value);
            if (value == null)
            {
              continue;
            }

            if (isTableCell)
            {
              ReplaceTagInCell(cell, fullTag, value, row, column);
            }
            else
            {
              paragraph.ReplaceTextInParagraph(fullTag, value);
            }
          }
        }
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка при замене текста в документе.", ex);
      }
    }

    /// <summary>
    /// Closing is done by disposing the wrapper that was opened on ResultFileName.
    /// </summary>
    protected override void Save(string fileName)
    {
      try
      {
        _documentWrapper.Dispose();
      }
      catch (Exception ex)
      {
        throw new Exception("Ошибка при закрытии документа.", ex);
      }
    }

    /// <summary>
    /// Governed by ShowWhenDone; UseShellExecute opens the file with whatever application the shell
    /// associates with it.
    /// </summary>
    protected override void Show(bool show)
    {
      if (!ShowWhenDone)
        return;

      try
      {
        var process = new Process { StartInfo = { FileName = ResultFileName, UseShellExecute = true } };
        process.Start();
      }
      catch (Exception ex)
      {
        throw new Exception("Не удалось открыть файл.", ex);
      }
    }
    #endregion

    #region Private

    /// <summary>
    /// Returns the first bracketed number after a word, e.g. "Items[3][1]" gives 3; a tag with no
    /// match gives 0.
    /// </summary>
    private static int GetIndexArray(string tag)
    {
      var tmp = new Regex(@"\w+\[(\d+)\]").Match(tag).Groups[1].Value;

      tmp = string.IsNullOrEmpty(tmp) ? "0" : tmp;

      return int.Parse(tmp);
    }

    /// <summary>
    /// Returns the word before the first '[', e.g. "Items[3]" gives "Items"; without a bracket the
    /// result is empty.
    /// </summary>
    private static string GetTagName(string fullTeg)
    {
      return new Regex(@"(\w+)\[").Match(fullTeg).Groups[1].Value;
    }

    /// <summary>
    /// True only when the tag is itself a key whose value is a zero-length array.
    /// </summary>
    private bool CheckArrayNull(string tag)
    {
      var dataForOutput = DataForOutput;

      if (!dataForOutput.ContainsKey(tag))
      {
        return false;
      }

      var temp = dataForOutput[tag];

      if (!(temp is Array))
      {
        return false;
      }

      if ((temp as Array).Length != 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// After replacing the text, the event is raised only when the base name maps to an array,
    /// passing the cell position and the first index of the tag; scalar tags raise nothing.
    /// </summary>
    private void ReplaceTagInCell(TableCell cell, string tag, string value, int row, int column)
    {
      cell.ReplaceText(tag, value);

      string tagName = GetTagName(tag);

      var dataForOutput = DataForOutput;
      if (!dataForOutput.ContainsKey(tagName))
      {
        return;
      }

      var temp = dataForOutput[tagName];
      if (temp is Array)
      {
        var index = GetIndexArray(tag);
        OnTableCellComplited(new TableCellComplitedEventArgs(
                               cell,
                               row,
                               column,
                               index,
                               tagName));
      }
    }

    /// <summary>
    /// Reformats only when a format is given and the value parses as a double, both in the current
    /// culture, e.g. "N2" turns "1234.5" into "1,234.50" under an English culture; otherwise the
    /// value is returned unchanged.
    /// </summary>
    private string SetFormat(string format, string value)
    {
      double tempValue;
      if (format.Length > 0 && double.TryParse(value, out tempValue))
      {
        value = tempValue.ToString(format);
      }

      return value;
    }
    #endregion
  }
}
