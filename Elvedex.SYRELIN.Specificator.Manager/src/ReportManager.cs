/*
 * Drives report generation from a shared ReportConfiguration. The constructor scans
 * Config.PluginsPath with Config.PluginsMask and gives each recognized plugin the templates found
 * in Config.TemplatesPath. Config.CheckPlugin decides whether each plugin is enabled, and the
 * first enabled one is preselected into Config.Plugin; document combiners are then composed.
 * Configure lets the user edit that same Config in a dialog. CreateDocumentation hands Config to
 * Worker.DoWork2, so the plugin and options Config holds at that moment are the ones used.
 */
using System;
using Elvedex.Common.ReportServices;
using Elvedex.SYRELIN.Specificator.Manager.ViewModels;
using Elvedex.SYRELIN.Specificator.Manager.Views;
using Elvedex.SYRELIN.WpfTools.ReportServices;
using Elvedex.Specificator.PluginBase;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Класс для формирования выходной документации
    /// </summary>
    public class ReportManager : IHaveOwnerWindow
    {
        #region Свойства

        /// <summary>
        /// Конфигурация 
        /// </summary>
        public ReportConfiguration Config { get; set; }

        /// <summary>
        /// Найденные плагины
        /// </summary>
        internal List<PluginInfo2> Plugins { get; set; }

        /// <summary>
        /// Плагины объединения
        /// </summary>
        [ImportMany]
        protected List<Lazy<IDocumentCombine, IDcoumentCombineMetadata>> DocumentCombines { get; set; }

        #endregion


        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ReportManager"/>
        /// </summary>
        /// <param name="config">Конфигурация</param>
        public ReportManager(ReportConfiguration config)
        {
            Config = config;
            LoadPlugins();
            InitializeDocumentCombines();
        }

        /// <summary>
        /// Показывает форму конфигурации
        /// </summary>
        /// <returns></returns>
        public bool Configure()
        {
            if (Plugins.Count == 0)
            {
                throw new Exception("Не найдены плагины для формирования выходной документации.\nПуть поиска плагинов:" + Config.PluginsPath);
            }

            // Enabled here means Config.CheckPlugin accepted the plugin. This check applies only
            // to a new document outside silent mode.
            if (Plugins.Count(plugin => plugin.IsEnabled) == 0 && Config.NewDocument && !Config.SilentMode)
            {
                throw new Exception("Не найдены доступные шаблоны для формирования выходной документации.\n");
            }

            // The view model reads and writes Config directly, so choices made in the dialog are
            // the ones CreateDocumentation uses later.
            var window = new ConfigurationWindow(new ReportConfigurationViewModel(Config, Plugins));
            if (_ownerWindow != IntPtr.Zero)
            {
                // Setting the native owner handle ties the dialog to the host window, which
                // SetOwner may have supplied as a raw handle.
                var windowInteropHelper = new WindowInteropHelper(window) { Owner = _ownerWindow };
            }
            return window.ShowDialog() ?? false;

        }

        /// <summary>
        /// Создает выходную документацию
        /// </summary>
        /// <param name="templateName">Имя файла шаблона</param>
        /// <param name="outputData">Данные для формирования</param>
        /// <param name="outputFolder">Путь к результирующей папке</param>
        /// <param name="targetFileName">Имя результирующего файла</param>
        /// <param name="progressReporter">Индикатор работы</param>
        /// <returns>Имя результирующего файла</returns>
        public string CreateDocumentation(string templateName, Dictionary<string, object> outputData, string outputFolder, string targetFileName, IProgressReporter progressReporter)
        {
            // Only per-call data goes into the argument. Plugin choice and options such as
            // NewDocument and ShowWhenDone are read from Config by DoWork2.
            var argument = new PluginArgument
            {
                TemplateFilePath = templateName,
                OutputDictionary = outputData,
                TargetFileTitle = targetFileName,
                TargetPath = outputFolder,
                ProgressReporter = progressReporter
            };
            var worker = new Worker(Config);
            return worker.DoWork2(argument);
        }

        /// <summary>
        /// Объединяет два файла в третий
        /// </summary>
        /// <param name="documentPaths">Пути к объединяемым файлам</param>
        /// <param name="resultFilePath">Путь и имя результирующего файла</param>
        public void Combine(string[] documentPaths, string resultFilePath)
        {
            if (documentPaths.Length == 0)
            {
                throw new ArgumentException("Список файлов для объединения не может быть пустым", "documentPaths");
            }

            // Reports the first missing path only; later missing files are not listed.
            var noExistedfile = documentPaths.FirstOrDefault(filePath => !File.Exists(filePath));
            if (noExistedfile != null)
            {
                throw new FileNotFoundException(string.Format("Файл '{0}' не найден", noExistedfile), noExistedfile);
            }

            var firstPath = documentPaths.First();
            var extension = Path.GetExtension(firstPath);
            if (string.IsNullOrEmpty(extension))
            {
                throw new Exception(string.Format("Ошибка в имени файла '{0}'. Не удалось получить расширение", firstPath));
            }

            // The combiner is chosen from the first file's extension with its leading dot removed,
            // e.g. "report.docx" is looked up as "docx". The other files' extensions are not
            // consulted.
            var documentCombine = DocumentCombines.FirstOrDefault(lazy => lazy.Metadata.Extensions.Contains(extension.Substring(1)));
            if (documentCombine == null)
            {
                throw new Exception(string.Format("Не найден плагин для объединения файлов с расширением '{0}'", extension));
            }
            // Value creates the combiner lazily, only when a file of its type is actually
            // combined.
            documentCombine.Value.Combine(documentPaths, resultFilePath);
        }

        /// <summary>
        /// Загружает плагины
        /// </summary>
        private void LoadPlugins()
        {
            // Plugins is created fresh first, so an empty folder leaves an empty list rather than
            // null, which Configure's count check needs.
            Plugins = new List<PluginInfo2>();
            var files = Directory.GetFiles(Config.PluginsPath, Config.PluginsMask);

            foreach (var file in files)
            {
                var fileInfo = new FileInfo(file);
                var plugin = new PluginInfo2();
                Assembly assembly;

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
                    if (plugin.LoadFromAssembly(assembly))
                    {
                        plugin.LoadTemplates(Config.TemplatesPath);
                        // Enabling is decided by the configuration's delegate, which can inspect
                        // the templates loaded just above.
                        plugin.IsEnabled = Config.CheckPlugin(plugin);
                        Plugins.Add(plugin);
                    }
                }
            }
            // Preselects the first enabled plugin, or null when none is enabled. DoWork2 throws if
            // Config.Plugin is still null when documentation is created.
            Config.Plugin = Plugins.FirstOrDefault(info2 => info2.IsEnabled);
        }

        /// <summary>
        /// Инициализирует плагины объединения
        /// </summary>
        private void InitializeDocumentCombines()
        {
            // MEF fills the ImportMany DocumentCombines list from DLLs matching
            // "Ru.OutputDocumentation.*.dll" in this assembly's folder. It does not search
            // Config.PluginsPath, and its pattern is wider than the plugin mask.
            AttributedModelServices.ComposeParts(
                new CompositionContainer(new DirectoryCatalog(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, @"Ru.OutputDocumentation.*.dll")),
                this);
        }

        #region IHaveOwnerWindow Members
        /// <summary>
        /// Native handle of the owner window; IntPtr.Zero, the default, means Configure shows its
        /// dialog without an owner.
        /// </summary>
        private IntPtr _ownerWindow;

        #region Implementation of IHaveOwnerWindow

        public void SetOwner(IntPtr handle)
        {
            _ownerWindow = handle;
        }

        public void SetOwner(Window ownerWindow)
        {
            // The helper's Handle is IntPtr.Zero for a window whose native handle has not been
            // created yet, in which case the dialog gets no owner.
            _ownerWindow = new WindowInteropHelper(ownerWindow).Handle;
        }
        #endregion

        #endregion
    }
}
