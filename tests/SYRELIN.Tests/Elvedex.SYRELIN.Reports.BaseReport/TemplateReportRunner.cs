using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvedex.SYRELIN.Reports.BaseReport;
using Elvedex.SYRELIN.Specificator.Manager;
using SYRELIN.Tests.OutputDocumentation;

namespace SYRELIN.Tests.Reports
{
    /// <summary>
    /// What ReportBase.Report does past its progress window: the report's own template (the embedded
    /// resource with the plug-in's extension) filled from the dictionary by the plug-in its output type picks.
    /// </summary>
    internal static class TemplateReportRunner
    {
        public static string Fill(ReportBase report, OutputPluginType outputType, Dictionary<string, object> dictionary)
        {
            // the report's own assembly (the tests' subclasses open protected members only)
            var type = report.GetType();
            while (type.Assembly == typeof(TemplateReportRunner).Assembly)
            {
                type = type.BaseType;
            }
            var assembly = type.Assembly;
            var extension = report.GetPluginExtension(outputType);
            var resource = assembly.GetManifestResourceNames().Single(name => name.EndsWith(extension));
            var templates = TemplateFiles.NewFolder();
            var template = Path.Combine(templates, "Template");
            using (var stream = assembly.GetManifestResourceStream(resource))
            using (var file = File.Create(template + extension))
            {
                stream.CopyTo(file);
            }
            var output = TemplateFiles.NewFolder();
            var config = new ReportConfiguration(info => true)
            {
                NewDocument = true,
                SilentMode = true,
                IsNeedParse = true,
                IsNeedMerging = false,
                ShowWhenDone = false,
                Plugin = new PluginInfo2 { Type = report.GetPluginType(outputType) }
            };

            var result = new Worker(config).DoWork2(new PluginArgument
            {
                TemplateFilePath = template,
                OutputDictionary = dictionary,
                TargetPath = output,
                TargetFileTitle = Path.Combine(output, "Report")
            });
            return Path.Combine(output, result);
        }
    }
}
