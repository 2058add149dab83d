using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace WordOpenXmlPlugin
{
  /// <summary>
  /// Wraps an open Word document and disposes of it together with the wrapper.
  /// </summary>
  public class DocumentWrapper : IDisposable
  {
    private readonly WordprocessingDocument _baseDocument;

    private List<TableWrapper> _tables;

    private List<Paragraph> _paragraphs;

    public DocumentWrapper(WordprocessingDocument document)
    {
      _baseDocument = document;
    }

    public WordprocessingDocument BaseDocument
    {
      get { return _baseDocument; }
    }

    /// <summary>
    /// Top-level tables of the body; nested tables are reached through their cells. The list is
    /// built on first access and then kept.
    /// </summary>
    public List<TableWrapper> Tables
    {
      get
      {
        if (_tables == null)
        {
          _tables = _baseDocument.MainDocumentPart.Document.Body.Elements<Table>()
                                 .Select(table => new TableWrapper(table))
                                 .ToList();
        }

        return _tables;
      }
    }

    /// <summary>
    /// Paragraphs of the body that are not inside a table. The list is built on first access and
    /// then kept.
    /// </summary>
    public List<Paragraph> Paragraphs
    {
      get
      {
        if (_paragraphs == null)
        {
          _paragraphs = _baseDocument.MainDocumentPart.Document.Body.Descendants<Paragraph>()
                                     .Where(paragraph => !paragraph.Ancestors<Table>().Any())
                                     .ToList();
        }

        return _paragraphs;
      }
    }

    /// <summary>
    /// Copies the template to the new file and makes the copy a document, not a template. An
    /// existing file at the target path is overwritten.
    /// </summary>
    public static void CreateFromTemplate(string template, string newDocumentFileName)
    {
      File.Copy(template, newDocumentFileName, true);

      using (var document = WordprocessingDocument.Open(newDocumentFileName, true))
      {
        document.ChangeDocumentType(WordprocessingDocumentType.Document);
      }
    }

    public void Dispose()
    {
      _baseDocument.Dispose();
    }
  }
}
