/*
 * Checks ReportBase's shared plumbing through a minimal subclass. It covers which plug-in type and
 * template extension each output type maps to, and when an output dictionary counts as empty. It
 * also covers how empty sequences are padded to one empty string, both by the in-place padding and
 * by the static CheckOnEmptyObjects.
 */
using System;
using System.Collections.Generic;
using Elvedex.SYRELIN.Reports.BaseReport;
using ExcelOpenXmlPlugin;
using WordOpenXmlPlugin;
using Xunit;

namespace SYRELIN.Tests.Reports
{
    public class ReportBaseTests
    {
        [Fact]
        public void TheOutputTypePicksThePlugInAndTheTemplateExtension()
        {
            var report = new TemplateReport();

            Assert.Equal(typeof(WordOpenXml), report.GetPluginType(OutputPluginType.Word));
            Assert.Equal(".dotx", report.GetPluginExtension(OutputPluginType.Word));
            Assert.Equal(typeof(ExcelOpenXml), report.GetPluginType(OutputPluginType.Excel));
            Assert.Equal(".xltx", report.GetPluginExtension(OutputPluginType.Excel));
            // A value outside the enum's named members, here 5, is rejected with an exception
            // rather than mapped to some default plug-in.
            Assert.Throws<ArgumentOutOfRangeException>(() => report.GetPluginType((OutputPluginType)5));
        }

        [Fact]
        public void ADictionaryOfEmptySequencesGetsOneEmptyStringPerKey()
        {
            var report = new TemplateReport();
            var empty = new Dictionary<string, object> { { "NAMES", new string[0] }, { "COSTS", new List<double>() } };
            // One non-sequence value, the integer count, is enough to make the dictionary count as
            // filled, even though NAMES is still an empty array.
            var filled = new Dictionary<string, object> { { "NAMES", new string[0] }, { "COUNT", 3 } };

            Assert.True(report.OutputDictionaryIsEmpty(empty));
            Assert.False(report.OutputDictionaryIsEmpty(filled));
            // Padding changes the passed dictionary in place and treats a List the same as an
            // array, which CheckOnEmptyObjects below does not.
            report.SetEmptyValuesToOutputDictionary(empty);
            Assert.Equal(new[] { string.Empty }, empty["NAMES"]);
            Assert.Equal(new[] { string.Empty }, empty["COSTS"]);
        }

        [Fact]
        public void OnlyEmptyArraysAreReplacedByTheEmptyObjectCheck()
        {
            var list = new List<int>();
            var checkedDictionary = ReportBase.CheckOnEmptyObjects(new Dictionary<string, object>
            {
                { "ARRAY", new int[0] }, { "LIST", list }, { "TEXT", "a" }
            });

            Assert.Equal(new[] { string.Empty }, checkedDictionary["ARRAY"]);
            // Same demands the identical instance, so an empty list is neither replaced nor copied
            // by this check.
            Assert.Same(list, checkedDictionary["LIST"]);
            Assert.Equal("a", checkedDictionary["TEXT"]);
        }

        /// <summary>
        /// Smallest concrete report: DoReport only forwards an empty dictionary to Report and is
        /// never run here; the class exists so the tests can reach ReportBase's helpers.
        /// </summary>
        private class TemplateReport : ReportBase
        {
            public override string Description => "Template report";

            protected override void DoReport(OutputPluginType outputPluginType, string fileName, bool showWhenDone)
            {
                Report(outputPluginType, fileName, showWhenDone, new Dictionary<string, object>());
            }
        }
    }
}
