/*
 * Builds reports through plugin assemblies and joins finished documents. The constructor finds the
 * plugins and their templates, then fills DocumentCombines through MEF. Configure shows the
 * settings dialog, owned by the handle given to SetOwner, and CreateDocumentation hands the
 * per-call data to a Worker built from the same Config.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using Elvedex.Common.ReportServices;
using Elvedex.Common.WpfTools.ReportServices;
using Elvedex.Specificator.Manager.ViewModels;
using Elvedex.Specificator.Manager.Views;
using Elvedex.Specificator.PluginBase;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  /// Создание документов
  /// </summary>
  public class ReportManager : IHaveOwnerWindow {
    /// <summary>
    /// Handle of the owner window; IntPtr.Zero, the default, means the dialog is shown without an
    /// owner.
    /// </summary>
    IntPtr _ownerWindow;

    public ReportManager(ReportConfiguration config) {
      Config = config;
      // Plugins is only assigned here, and Config.Plugin gets its first choice from this scan, so
      // Configure depends on it.
      LoadPlugins();
      InitializeDocumentCombines();
    }

    /// <summary>
    /// Настройки для печати текущего документа
    /// </summary>
    public ReportConfiguration Config { get; set; }

    internal List<PluginInfo2> Plugins { get; set; }

    /// <summary>
    /// Filled by composition in InitializeDocumentCombines; Lazy lets Combine read each combiner's
    /// metadata without creating it.
    /// </summary>
    [ImportMany]
    protected List<Lazy<IDocumentCombine, IDcoumentCombineMetadata>> DocumentCombines { get; set; }

    /// <summary>
    /// Вызов окна конфигурации
    /// </summary>
    public bool Configure() {
      // An empty plugin list is always an error; no enabled plugin is an error only when a new
      // document is needed outside silent mode.
      if (Plugins.Count == 0)
        throw new Exception("Не найдены плагины для формирования выходной документации.\nПуть поиска плагинов:" + Config.PluginsPath);

      var enabledCount = Plugins.Count(plugin => plugin.IsEnabled);
      if (enabledCount == 0 && Config.NewDocument && !Config.SilentMode)
        throw new Exception("Не найдены доступные шаблоны для формирования выходной документации.\n");

      // The view model's setters write straight into Config, so the dialog edits Config itself.
      var configView = new ConfigurationWindow(new ReportConfigurationViewModel(Config, Plugins));
      if (_ownerWindow != IntPtr.Zero) {
        new WindowInteropHelper(configView).Owner = _ownerWindow;
      }
      var configResult = configView.ShowDialog();
      // ShowDialog returns a nullable bool; only an explicit true counts as confirmed.
      return configResult == true;
    }

    /// <summary>
    /// Создать документ
    /// </summary>
    /// <param name="templateName">Имя шаблона. Плагин для формирования документа подберется сам</param>
    /// <param name="outputData">Данные для документа</param>
    /// <param name="outputFolder">Папка, в которой создается документ</param>
    /// <param name="targetFileName">Задает имя итогового файла. Если не указать расширение, плагин сам подставит нужное</param>
    /// <param name="progressReporter">Отображение прогресса</param>
    /// <returns>Путь к созданному файлу</returns>
    public string CreateDocumentation(string templateName, Dictionary<string, object> outputData, string outputFolder, string targetFileName, IProgressReporter progressReporter) {
      // Only per-call values go into PluginArgument; the other settings and the chosen plugin
      // travel in Config.
      var worker = new Worker(Config);

      var pluginArgument = new PluginArgument {
        TemplateFilePath = templateName,
        OutputDictionary = outputData,
        TargetFileTitle = targetFileName,
        TargetPath = outputFolder,
        ProgressReporter = progressReporter
      };

      return worker.DoWork2(pluginArgument);
    }

    /// <summary>
    /// Объединить документы
    /// </summary>
    /// <param name="documentPaths">Пути к документам, которые необходимо объединить</param>
    /// <param name="resultFilePath">Путь к итоговому документу</param>
    public void Combine(string[] documentPaths, string resultFilePath) {
      // The extension of the first file alone decides which combiner is used.
      if (documentPaths.Length == 0)
        throw new ArgumentException("Список файлов для объединения не может быть пустым", "documentPaths");

      var falseExistsFile = documentPaths.FirstOrDefault(filePath => !File.Exists(filePath));
      if (falseExistsFile != null)
        throw new FileNotFoundException(string.Format("Файл '{0}' не найден", falseExistsFile), falseExistsFile);

      var extension = Path.GetExtension(documentPaths.First());
      if (string.IsNullOrEmpty(extension))
        throw new Exception(string.Format("Ошибка в имени файла '{0}'. Не удалось получить расширение", documentPaths.First()));

      // Extensions are compared without the dot: for "a.docx", GetExtension gives ".docx" and
      // Substring(1) gives "docx".
      var documentCombine = DocumentCombines.FirstOrDefault(lazy => lazy.Metadata.Extensions.Contains(extension.Substring(1)));
      if (documentCombine == null)
        throw new Exception(string.Format("Не найден плагин для объединения файлов с расширением '{0}'", extension));

      documentCombine.Value.Combine(documentPaths, resultFilePath);
    }

    private void LoadPlugins() {
      Plugins = new List<PluginInfo2>();

      // Files that fail to load, or have no public non-abstract type marked with PluginAttribute,
      // are left out of Plugins.
      foreach (var plugFile in Directory.GetFiles(Config.PluginsPath, Config.PluginsMask)) {
        var file = new FileInfo(plugFile);

        var plugin = new PluginInfo2();
        Assembly assembly;
        try {
          assembly = Assembly.LoadFrom(file.FullName);
        }
        catch (Exception) {
          assembly = null;
        }
        if (assembly != null && plugin.LoadFromAssembly(assembly)) {
          // Templates are listed first, so CheckPlugin can see them when it decides IsEnabled.
          plugin.LoadTemplates(Config.TemplatesPath);
          plugin.IsEnabled = Config.CheckPlugin(plugin);

          Plugins.Add(plugin);
        }
      }

      // This is null when no plugin is enabled, which the view model reports as a validation
      // error.
      Config.Plugin = Plugins.FirstOrDefault(info2 => info2.IsEnabled);
    }

    private void InitializeDocumentCombines() {
      var pluginsLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

      // Unlike LoadPlugins, this always searches this assembly's folder, with a mask that is wider
      // than the plugin mask.
      var directoryCatalog = new DirectoryCatalog(pluginsLocation, "Ru.OutputDocumentation.*.dll");
      var container = new CompositionContainer(directoryCatalog);
      AttributedModelServices.ComposeParts(container, this);
    }

    public void SetOwner(IntPtr handle) {
      _ownerWindow = handle;
    }

    public void SetOwner(Window ownerWindow) {
      // The handle is read now; for a window not yet shown it is IntPtr.Zero, so the dialog would
      // get no owner.
      _ownerWindow = new WindowInteropHelper(ownerWindow).Handle;
    }
  }
}
