/*
 * Exercises Worker.DoWork2 with the real Excel and Word output plug-ins. The tests check plug-in
 * discovery by path and mask, and that templates are matched to a plug-in by file extension. They
 * also cover the async path through an IProgressReporter, where progress messages and errors are
 * captured, and failure when no plug-in is set. Each PluginArgument names the template without its
 * extension, carries the tag values and gives the target folder and file title. The result is that
 * folder, the title and the plug-in's own output extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Specificator.Manager;
using ExcelOpenXmlPlugin;
using SYRELIN.Tests.OutputDocumentation;
using WordOpenXmlPlugin;
using Xunit;

namespace SYRELIN.Tests.SpecificatorManager
{
    /// <summary>
    /// ReportManager itself implements IHaveOwnerWindow (System.Windows.Window), so its type loads only
    /// where WPF runs; these tests go through the configuration, plug-in info and Worker it is built on.
    /// </summary>
    public class WorkerTests
    {
        [Fact]
        public void TheDefaultPathAndMaskFindBothOutputPlugIns()
        {
            // The constructor takes a predicate over plug-ins, and here it accepts every one.
            var config = new ReportConfiguration(plugin => true);

            var found = Directory.GetFiles(config.PluginsPath, config.PluginsMask).Select(Path.GetFileName);

            // The names are sorted so that the comparison does not depend on the order in which
            // the directory lists its files.
            Assert.Equal(
                new[] { "Ru.OutputDocumentation.ExcelOpenXmlPlugin.dll", "Ru.OutputDocumentation.WordOpenXmlPlugin.dll" },
                found.OrderBy(name => name));
        }

        [Fact]
        public void ThePlugInWhoseExtensionTheTemplateHasWritesTheDocument()
        {
            var templates = TemplateFiles.NewFolder();
            TemplateFiles.CreateWordTemplate(Path.Combine(templates, "Spec.dotx"));
            var output = TemplateFiles.NewFolder();
            var plugins = new[] { NewPlugin(typeof(ExcelOpenXml), "xltx"), NewPlugin(typeof(WordOpenXml), "dotx") };
            // Each plug-in loads the folder and checks the extensionless template path. Only the
            // one whose extension matches the .dotx file lists "Spec" and becomes enabled.
            foreach (var plugin in plugins)
            {
                plugin.LoadTemplates(templates);
                plugin.CheckTemplate(Path.Combine(templates, "Spec"));
            }
            // Single throws unless exactly one plug-in is enabled, so this line also checks that
            // the extension match picked one.
            var config = new ReportConfiguration(plugin => true) { ShowWhenDone = false, Plugin = plugins.Single(p => p.IsEnabled) };

            var result = new Worker(config).DoWork2(Argument(templates, output, null));

            Assert.Equal(new[] { "Spec" }, plugins[1].Templates);
            Assert.Empty(plugins[0].Templates);
            Assert.Equal(Path.Combine(output, "Out.docx"), result);
            // The title tag, split over two runs in the template, comes back filled as one
            // paragraph.
            Assert.Equal("Title: Report", TemplateFiles.ReadWordLines(result)[0]);
        }

        [Fact]
        public void AnAsyncPlugInRunsInTheReporterWhichGetsItsProgressAndErrors()
        {
            var templates = TemplateFiles.NewFolder();
            TemplateFiles.CreateExcelTemplate(Path.Combine(templates, "Spec.xltx"));
            var output = TemplateFiles.NewFolder();
            var plugin = NewPlugin(typeof(ExcelOpenXml), "xltx");
            // With Async set, the work is expected to run through the reporter's Start, which is
            // how the messages below get recorded.
            plugin.Async = true;
            var config = new ReportConfiguration(p => true) { ShowWhenDone = false, Plugin = plugin };
            var reporter = new InlineReporter();

            var result = new Worker(config).DoWork2(Argument(templates, output, reporter));

            Assert.Equal(Path.Combine(output, "Out.xlsx"), result);
            Assert.Contains("Формирование шаблона (indeterminate)", reporter.Info.Messages);
            // The "(1/1)" comes from the plug-in's own text, because RecordingInfo adds no count.
            Assert.Contains("Обработка таблиц (1/1)", reporter.Info.Messages);

            var failing = new InlineReporter();
            // The output folder holds only Out.xlsx and no Spec.xltx, so opening the template
            // fails. The reporter stores that one error, and DoWork2 still throws.
            var error = Assert.Throws<Exception>(() => new Worker(config).DoWork2(Argument(output, output, failing)));
            Assert.Equal("Ошибка при открытии документа.", error.Message);
            Assert.Single(failing.Errors);
        }

        [Fact]
        public void WithoutAPlugInNothingIsCreated()
        {
            var output = TemplateFiles.NewFolder();
            var config = new ReportConfiguration(plugin => true);

            // No Plugin is set on the configuration, so DoWork2 throws before any file is written.
            var error = Assert.Throws<Exception>(() => new Worker(config).DoWork2(Argument(output, output, null)));

            Assert.Contains("Не указан плагин", error.Message);
            Assert.Empty(Directory.GetFiles(output));
        }

        private static PluginInfo2 NewPlugin(Type type, string extension)
        {
            return new PluginInfo2 { Type = type, Extensions = new List<string> { extension } };
        }

        private static PluginArgument Argument(string templates, string output, IProgressReporter reporter)
        {
            // ITEMS and PRICES have equal lengths, so each index gives one table row.
            return new PluginArgument
            {
                TemplateFilePath = Path.Combine(templates, "Spec"),
                OutputDictionary = new Dictionary<string, object>
                {
                    { "TITLE", "Report" },
                    { "ITEMS", new[] { "a", "b" } },
                    { "PRICES", new[] { "1", "2" } },
                },
                TargetPath = output,
                TargetFileTitle = "Out",
                ProgressReporter = reporter
            };
        }

        /// <summary>
        /// Runs the action at once on the calling thread, collecting its errors, as the progress
        /// window does on its worker.
        /// </summary>
        private class InlineReporter : IProgressReporter
        {
            public RecordingInfo Info { get; } = new RecordingInfo();
            public List<Exception> Errors { get; } = new List<Exception>();
            /// <summary>
            /// True as soon as Start has caught any exception.
            /// </summary>
            public bool HasErrors => Errors.Any();
            public bool IsCancel { get; private set; }
            public object Result { get; set; }
            /// <summary>
            /// This only sets the flag; Start reads neither it nor anything else to stop.
            /// </summary>
            public void Cancel() => IsCancel = true;
            /// <summary>
            /// Wraps the two-argument action so that both overloads share the same error capture,
            /// with a null argument.
            /// </summary>
            public void Start(Action<IProgressReporter, IReportInfo> reportAction) => Start<object>((r, i, a) => reportAction(r, i), null);

            /// <summary>
            /// Runs the action synchronously. An exception is stored in Errors instead of being
            /// rethrown, so the caller learns of it only through HasErrors or Errors.
            /// </summary>
            public void Start<TArg>(Action<IProgressReporter, IReportInfo, TArg> reportAction, TArg argument)
            {
                try
                {
                    reportAction(this, Info, argument);
                }
                catch (Exception exception)
                {
                    Errors.Add(exception);
                }
            }
        }

        private class RecordingInfo : IReportInfo
        {
            public List<string> Messages { get; } = new List<string>();
            public bool IsCancel { get; set; }
            public bool IsIndeterminate { get; set; }
            /// <summary>
            /// A bare count is ignored, so only messages with text are recorded.
            /// </summary>
            public void ReportProgress(int completed) { }
            /// <summary>
            /// The suffix reflects IsIndeterminate at the moment of the call. That is how the
            /// expected "Формирование шаблона (indeterminate)" is formed.
            /// </summary>
            public void ReportProgress(string info) => Messages.Add(info + (IsIndeterminate ? " (indeterminate)" : ""));
            /// <summary>
            /// The text is recorded as given and the completed count is dropped.
            /// </summary>
            public void ReportProgress(int completed, string info) => Messages.Add(info);
        }
    }
}
