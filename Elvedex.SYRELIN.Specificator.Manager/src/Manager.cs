/*
 * Produces an output document through a plugin chosen from DLLs in a folder. Each
 * CreateDocumentation call rescans the folder with PluginsMask and replaces Plugins. It marks each
 * plugin enabled when a template file with one of its extensions sits next to templateName. It
 * then copies this object's settings and the plugin list into a PluginArgument for Worker.DoWork.
 * Settings such as SilentMode and NewDocument must therefore be set before the call.
 */
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Specificator.Manager;
using Elvedex.SYRELIN.WpfTools.ReportServices;
using Elvedex.Specificator.PluginBase.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Kept only for existing callers; each call rescans the plugin folder and refills Plugins.
    /// </summary>
    [Obsolete("Данный класс будет удален. Вместо него необходимо использовать ReportManager")]
    public class Manager
    {
        #region Свойства

        public bool IsNeedParse { get; set; }

        public bool NewDocument { get; set; }

        public Dictionary<string, object> OutputDictionary { get; private set; }

        public List<PluginInfo> Plugins { get; set; }

        public string PluginsMask { get; set; }

        public bool ShowWhenDone { get; set; }

        public bool SilentMode { get; set; }

        public TableEvents TableEvents { get; private set; }
        public bool IsNeedMerging { get; set; }

        #endregion

        #region Конструктор

        public Manager()
        {
            TableEvents = new TableEvents();
            NewDocument = true;
            IsNeedParse = true;
            ShowWhenDone = true;
            Plugins = new List<PluginInfo>();
            // A file-name pattern for Directory.GetFiles: it matches names that start with
            // "Ru.OutputDocumentation." and end with "Plugin.dll".
            PluginsMask = @"Ru.OutputDocumentation.*Plugin.dll";
            IsNeedMerging = true;
        }

        #endregion

        public bool CreateDocumentation(string templateName, Dictionary<string, object> outputData, string targetPath, string targetFileName, out string resultFileName, string pathFindPlugin = null)
        {
            var progressReporter = new ProgressReporter();
            // Supplies a fresh ProgressReporter, so the argument always carries a reporter even
            // when the caller has none.
            return CreateDocumentation(templateName, outputData, targetPath, targetFileName, out resultFileName, progressReporter, pathFindPlugin);
        }

        public bool CreateDocumentation(string templateName, Dictionary<string, object> outputData, string targetPath, string targetFileName,
            out string resultFileName, IProgressReporter progressReporter, string pathFindPlugin = null)
        {
            OutputDictionary = outputData;
            // With no search path given, plugins are looked up in the folder of this assembly; a
            // null DirectoryName falls back to an empty path.
            if (pathFindPlugin == null)
            {
                var fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
                pathFindPlugin = fileInfo.DirectoryName ?? string.Empty;
            }
            
            LoadPlugins(templateName, pathFindPlugin);

            if (Plugins.Count == 0)
            {
                throw new Exception("Не найдены плагины для формирования выходной документации.\nПуть поиска плагинов:" + pathFindPlugin);
            }

            // Only raised for a new document outside silent mode. In silent mode Worker.DoWork
            // makes its own choice and throws when nothing fits. When NewDocument is false, the
            // enabled flags are not required here.
            if (Plugins.Count(plugin => plugin.IsEnabled) == 0 && NewDocument && !SilentMode)
            {
                throw new Exception("Не найдены доступные шаблоны для формирования выходной документации.\nФайл шаблона:" + templateName);
            }

            var worker = new Worker();
            return worker.DoWork(SilentMode, new PluginArgument
                                             {
                                                TemplateFilePath = templateName,
                                                IsNeedParse = IsNeedParse,
                                                NewDocument = NewDocument,
                                                OutputDictionary = outputData,
                                                ShowWhenDone = ShowWhenDone,
                                                TableEvents = TableEvents,
                                                TargetFileTitle = targetFileName,
                                                TargetPath = targetPath,
                                                Plugins = Plugins,
                                                IsNeedMerging = IsNeedMerging,
                                                ProgressReporter = progressReporter,
                                             }, out resultFileName);
        }

        private void LoadPlugins(string templateName, string pathFindPlugin)
        {
            // Scans only the top level of the folder. Plugins is replaced rather than appended to,
            // so plugins from an earlier call do not pile up in the list.
            var files = Directory.GetFiles(pathFindPlugin, PluginsMask);
            Plugins = new List<PluginInfo>();

            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                var plugin = new PluginInfo();
                Assembly assembly;

                // A file that matches the mask but cannot be loaded as an assembly is skipped
                // without any message.
                try
                {
                    assembly = Assembly.LoadFrom(fileInfo.FullName);
                }
                catch (Exception)
                {
                    assembly = null;
                }
                
                if (assembly != null)
                {
                    // Assemblies with no public, non-abstract type carrying PluginAttribute are
                    // dropped, so only recognized plugins enter the list.
                    if (plugin.LoadFromAssembly(assembly))
                    {
                        // Enables the plugin when templateName plus "." plus one of its extensions
                        // exists. For example, template C:\T\spec with extensions docx,xlsx is
                        // enabled if C:\T\spec.docx exists.
                        plugin.CheckTemplate(templateName);
                        Plugins.Add(plugin);
                    }
                }
            }
        }
    }
}
