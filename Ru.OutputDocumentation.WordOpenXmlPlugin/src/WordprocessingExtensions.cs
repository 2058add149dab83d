using System;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// Text access to Word elements whose text may be split over several runs.
  /// </summary>
  public static class WordprocessingExtensions
  {
    /// <summary>
    /// Text of the element's paragraphs (nested tables included), one line per paragraph.
    /// </summary>
    public static string GetText(this OpenXmlElement element)
    {
      return string.Join(Environment.NewLine, element.Descendants<Paragraph>().Select(paragraph => paragraph.InnerText));
    }

    /// <summary>
    /// Replaces the text in every paragraph of the cell.
    /// </summary>
    public static void ReplaceText(this TableCell cell, string oldText, string newText)
    {
      foreach (var paragraph in cell.Descendants<Paragraph>().ToArray())
      {
        paragraph.ReplaceTextInParagraph(oldText, newText);
      }
    }

    /// <summary>
    /// Replaces every occurrence of the text in the paragraph, also where it is split over several
    /// runs: the new text goes into the run where the old one starts, keeping that run's format,
    /// and the rest of the old text is removed from the runs after it.
    /// </summary>
    public static void ReplaceTextInParagraph(this Paragraph paragraph, string oldText, string newText)
    {
      if (string.IsNullOrEmpty(oldText))
      {
        return;
      }

      newText = newText ?? string.Empty;
      var start = 0;
      while (true)
      {
        var texts = paragraph.Descendants<Text>().ToList();
        var whole = string.Concat(texts.Select(text => text.Text));
        var index = start <= whole.Length ? whole.IndexOf(oldText, start, StringComparison.Ordinal) : -1;
        if (index < 0)
        {
          return;
        }

        var end = index + oldText.Length;
        var position = 0;
        var isFirst = true;
        foreach (var text in texts)
        {
          var textStart = position;
          var textEnd = position + text.Text.Length;
          position = textEnd;

          if (textEnd <= index)
          {
            continue;
          }

          if (textStart >= end)
          {
            break;
          }

          var tail = end < textEnd ? text.Text.Substring(end - textStart) : string.Empty;
          if (isFirst)
          {
            text.Text = text.Text.Substring(0, index - textStart) + newText + tail;
            text.Space = SpaceProcessingModeValues.Preserve;
            isFirst = false;
          }
          else
          {
            text.Text = tail;
          }
        }

        start = index + newText.Length;
      }
    }
  }
}
