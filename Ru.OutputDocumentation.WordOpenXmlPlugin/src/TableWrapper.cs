using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// Wraps a Word table and expands its array tags into rows and cells.
  /// </summary>
  public class TableWrapper
  {
    private readonly Table _table;

    public TableWrapper(Table table)
    {
      _table = table;
    }

    public IEnumerable<RowWrapper> Rows
    {
      get { return _table.Elements<TableRow>().Select(row => new RowWrapper(row)); }
    }

    /// <summary>
    /// Copies each row holding #{NAME[D]...} (nested tables included) once per element of NAME:
    /// countFunc(NAME, 0, 0) rows in all, where the row itself becomes NAME[0].
    /// </summary>
    public void ExpandExternal(Func<string, int, int, int> countFunc)
    {
      if (countFunc == null) { throw new ArgumentNullException("countFunc"); }

      foreach (var row in _table.Elements<TableRow>().ToArray())
      {
        var match = TagsHelper.ExpandDownTag.Match(row.GetText());
        if (!match.Success)
        {
          continue;
        }

        var count = countFunc(match.Groups[1].Value, 0, 0);
        Expand(row, count, TagsHelper.ExpandDownTag, index => "#{$1[" + index + "]");
      }
    }

    /// <summary>
    /// Copies each cell holding #{NAME[R]} or #{NAME[i][R]} to the right: countFunc(NAME, 0, 0)
    /// or countFunc(NAME, 1, i) cells in all.
    /// </summary>
    public void ExpandRight(Func<string, int, int, int> countFunc)
    {
      if (countFunc == null) { throw new ArgumentNullException("countFunc"); }

      foreach (var cell in _table.Descendants<TableCell>().ToArray())
      {
        var match = TagsHelper.ExpandRightTag.Match(GetOwnText(cell));
        if (!match.Success)
        {
          continue;
        }

        var name = match.Groups[1].Value;
        var count = match.Groups[3].Success
          ? countFunc(name, 1, int.Parse(match.Groups[3].Value))
          : countFunc(name, 0, 0);
        Expand(cell, count, TagsHelper.ExpandRightTag, index => "#{$1$2[" + index + "]");
      }
    }

    /// <summary>
    /// Copies each row holding #{NAME[i][D]} (in this table or a nested one) once per element of
    /// NAME[i]: countFunc(NAME, 1, i) rows in all.
    /// </summary>
    public void ExpandNested(Func<string, int, int, int> countFunc)
    {
      if (countFunc == null) { throw new ArgumentNullException("countFunc"); }

      foreach (var row in _table.Descendants<TableRow>().ToArray())
      {
        var match = TagsHelper.ExpandNestedTag.Match(GetOwnText(row));
        if (!match.Success)
        {
          continue;
        }

        var count = countFunc(match.Groups[1].Value, 1, int.Parse(match.Groups[2].Value));
        Expand(row, count, TagsHelper.ExpandNestedTag, index => "#{$1[$2][" + index + "]");
      }
    }

    /// <summary>
    /// The element stays as index 0 and count - 1 copies follow it with indexes 1, 2, ...; with a
    /// count of 0 or less nothing changes.
    /// </summary>
    private static void Expand(OpenXmlElement element, int count, Regex tag, Func<int, string> replacement)
    {
      if (count <= 0)
      {
        return;
      }

      var last = element;
      for (var i = 1; i < count; i++)
      {
        var copy = element.CloneNode(true);
        SetIndex(copy, tag, replacement(i));
        last.InsertAfterSelf(copy);
        last = copy;
      }

      SetIndex(element, tag, replacement(0));
    }

    private static void SetIndex(OpenXmlElement element, Regex tag, string replacement)
    {
      foreach (var paragraph in element.Descendants<Paragraph>())
      {
        var values = tag.Matches(paragraph.InnerText).Cast<Match>().Select(match => match.Value).Distinct().ToArray();
        foreach (var value in values)
        {
          paragraph.ReplaceTextInParagraph(value, tag.Replace(value, replacement));
        }
      }
    }

    /// <summary>
    /// Text of the element's own paragraphs, without those of tables nested in it.
    /// </summary>
    private static string GetOwnText<T>(T element) where T : OpenXmlElement
    {
      return string.Join(
        Environment.NewLine,
        element.Descendants<Paragraph>()
               .Where(paragraph => paragraph.Ancestors<T>().First() == element)
               .Select(paragraph => paragraph.InnerText));
    }
  }
}
