/*
 * Drives the ExcelOpenXml plug-in against the .xltx template from TemplateFiles. The template path
 * is passed without its extension, and the plug-in adds ".xltx" to it. The result is written to
 * TargetPath with TargetFileName plus ".xlsx". With IsNeedParse, tags are filled, and an array tag
 * expands its table row into one row per element. The tests also cover a reserved name, a value
 * with a special character, and a template that does not exist.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ExcelOpenXmlPlugin;
using Xunit;

namespace SYRELIN.Tests.OutputDocumentation
{
    public class ExcelOpenXmlTests
    {
        [Fact]
        public void FillsTheTagsAndExpandsTheArrayIntoTableRows()
        {
            var folder = TemplateFiles.NewFolder();
            var template = Path.Combine(folder, "Spec");
            TemplateFiles.CreateExcelTemplate(template + ".xltx");
            var plugin = new ExcelOpenXml { TargetPath = folder, TargetFileName = "Out", IsNeedParse = true };

            // Three elements replace the one template data row, which adds two rows, while TOTAL
            // is formatted by the tag's F1 format.
            plugin.CreateDocumentation(template, new Dictionary<string, object>
            {
                { "TITLE", "Report" },
                { "TOTAL", 2 },
                { "ITEMS", new[] { "a", "b", "c" } },
                { "PRICES", new[] { 10, 20, 30 } },
            }, null);

            var result = Path.Combine(folder, "Out.xlsx");
            Assert.Equal(result, plugin.ResultFileName);
            Assert.Equal("Name", TemplateFiles.ReadExcelCell(result, "A1"));
            // ITEMS fills A2 to A4 and PRICES fills B2 to B4, index by index.
            Assert.Equal(new[] { "a", "b", "c" }, new[] { "A2", "A3", "A4" }.Select(c => TemplateFiles.ReadExcelCell(result, c)));
            Assert.Equal(new[] { "10", "20", "30" }, new[] { "B2", "B3", "B4" }.Select(c => TemplateFiles.ReadExcelCell(result, c)));
            Assert.Equal("Report", TemplateFiles.ReadExcelCell(result, "D1"));
            // The expected text uses the current culture's decimal separator, as the plug-in's
            // formatting does.
            Assert.Equal(2.0.ToString("F1"), TemplateFiles.ReadExcelCell(result, "D2"));
            // The row below the table moves down by the added rows; a tag the data lacks stays.
            Assert.Equal("#{MISSING}", TemplateFiles.ReadExcelCell(result, "A5"));
        }

        [Fact]
        public void AValueWithAnAmpersandIsWrittenAsItIs()
        {
            var folder = TemplateFiles.NewFolder();
            var template = Path.Combine(folder, "Spec");
            TemplateFiles.CreateExcelTemplate(template + ".xltx");
            var plugin = new ExcelOpenXml { TargetPath = folder, TargetFileName = "Out", IsNeedParse = true };

            // The ampersand must come back as a literal character and not as an XML entity.
            plugin.CreateDocumentation(template, new Dictionary<string, object> { { "TITLE", "ООО «Рога & Копыта»" } }, null);

            Assert.Equal("ООО «Рога & Копыта»", TemplateFiles.ReadExcelCell(plugin.ResultFileName, "D1"));
        }

        [Fact]
        public void AnExistingResultIsKeptAndTheNextFreeNameIsUsed()
        {
            var folder = TemplateFiles.NewFolder();
            var template = Path.Combine(folder, "Spec");
            TemplateFiles.CreateExcelTemplate(template + ".xltx");
            // A file already holding the target name makes the plug-in pick "Out(1).xlsx" and
            // leave the old file as it is.
            File.WriteAllText(Path.Combine(folder, "Out.xlsx"), "old");
            var plugin = new ExcelOpenXml { TargetPath = folder, TargetFileName = "Out" };

            plugin.CreateDocumentation(template, new Dictionary<string, object>(), null);

            Assert.Equal(Path.Combine(folder, "Out(1).xlsx"), plugin.ResultFileName);
            Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "Out.xlsx")));
            // Without parsing the result is the plain copy of the template.
            Assert.Equal("#{TITLE}", TemplateFiles.ReadExcelCell(plugin.ResultFileName, "D1"));
        }

        [Fact]
        public void AMissingTemplateFailsWithItsName()
        {
            var folder = TemplateFiles.NewFolder();
            var plugin = new ExcelOpenXml { TargetPath = folder, TargetFileName = "Out", IsNeedParse = true };

            // The failure is wrapped, and the inner exception names the template with the
            // extension the plug-in added.
            var error = Assert.Throws<Exception>(() => plugin.CreateDocumentation(Path.Combine(folder, "None"), new Dictionary<string, object>(), null));

            Assert.Contains("None.xltx", error.InnerException.Message);
            // No result file is left behind when the template cannot be opened.
            Assert.False(File.Exists(Path.Combine(folder, "Out.xlsx")));
        }
    }
}
