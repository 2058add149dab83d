/*
 * Tests a Word template plugin end to end. Each test writes a template into a fresh folder, points
 * a WordOpenXml instance at that folder with a target name and parsing on, and calls
 * CreateDocumentation with a tag-to-value dictionary. It then reads the produced document back as
 * lines. The tests cover tag replacement, table row copying, per-tag number formats and a rejected
 * key.
 */
using System.Collections.Generic;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Elvedex.Specificator.PluginBase.Events;
using WordOpenXmlPlugin;
using Xunit;

namespace SYRELIN.Tests.OutputDocumentation
{
    public class WordOpenXmlTests
    {
        [Fact]
        public void ReplacesTheTagsAndCopiesTheTableRowPerElement()
        {
            var folder = TemplateFiles.NewFolder();
            // The template path is passed without its extension, while the file itself is created
            // as Spec.dotx.
            var template = Path.Combine(folder, "Spec");
            TemplateFiles.CreateWordTemplate(template + ".dotx");
            var completed = new List<string>();
            var tableEvents = new TableEvents();
            // Each completed table cell is recorded as tag, element index, row and column, so the
            // order and position of filled cells can be checked.
            tableEvents.TableCellComplited += (sender, e) => completed.Add(e.TagName + e.Index + "@" + e.Row + ":" + e.Column);
            var plugin = new WordOpenXml { TargetPath = folder, TargetFileName = "Out", IsNeedParse = true };
            plugin.SetTableEvents(tableEvents);

            plugin.CreateDocumentation(template, new Dictionary<string, object>
            {
                { "TITLE", "Report" },
                { "EMPTY", new string[0] },
                { "ITEMS", new[] { "a", "b" } },
                { "PRICES", new[] { "1", "2" } },
            }, null);

            // The output is named from TargetPath and TargetFileName with a .docx extension, not
            // from the .dotx template.
            Assert.Equal(Path.Combine(folder, "Out.docx"), plugin.ResultFileName);
            // A tag split over runs is replaced, a tag the data lacks stays, an empty array's tag is cleared.
            Assert.Equal(
                new[] { "Title: Report", "#{MISSING}", "", "Name|Price", "a|1", "b|2" },
                TemplateFiles.ReadWordLines(plugin.ResultFileName));
            // Row 0 holds the header, so element 0 of ITEMS and PRICES lands in row 1, columns 0
            // and 1, and each row is filled before the next.
            Assert.Equal(new[] { "ITEMS0@1:0", "PRICES0@1:1", "ITEMS1@2:0", "PRICES1@2:1" }, completed);
        }

        [Fact]
        public void EachTagIsFormattedByItsOwnFormat()
        {
            var folder = TemplateFiles.NewFolder();
            var template = Path.Combine(folder, "Spec");
            using (var document = WordprocessingDocument.Create(template + ".dotx", DocumentFormat.OpenXml.WordprocessingDocumentType.Template))
            {
                document.AddMainDocumentPart().Document = new Document(new Body(new Paragraph(new Run(new Text("#{PRICE:F1} / #{COUNT:F0}")))));
            }
            var plugin = new WordOpenXml { TargetPath = folder, TargetFileName = "Out", IsNeedParse = true };

            plugin.CreateDocumentation(template, new Dictionary<string, object> { { "PRICE", "2" }, { "COUNT", "3" } }, null);

            // The expected text uses the current culture's F1 formatting of 2, so the decimal
            // separator matches the machine running the test.
            Assert.Equal(new[] { 2.0.ToString("F1") + " / 3" }, TemplateFiles.ReadWordLines(plugin.ResultFileName));
        }

        [Fact]
        public void AKeyThatRepeatsAnArrayElementStopsTheDocument()
        {
            var folder = TemplateFiles.NewFolder();
            var template = Path.Combine(folder, "Spec");
            TemplateFiles.CreateWordTemplate(template + ".dotx");
            var plugin = new WordOpenXml { TargetPath = folder, TargetFileName = "Out", IsNeedParse = true };

            // The ITEMS[0] key clashes with the key for the first element of the ITEMS array.
            var error = Assert.ThrowsAny<System.Exception>(() => plugin.CreateDocumentation(template, new Dictionary<string, object>
            {
                { "ITEMS", new[] { "a" } },
                { "ITEMS[0]", "b" },
            }, null));

            // The error that names the key is wrapped twice, so its message is read two
            // InnerException levels down.
            Assert.Contains("ITEMS[0]", error.InnerException.InnerException.Message);
        }
    }
}
