using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Elvedex.Common.ReportServices;
using Elvedex.Common.WpfTools.ReportServices;
using Elvedex.Specificator.PluginBase;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  ///   Менеджер плагинов
  /// </summary>
  [Obsolete("Данный класс будет удален. Вместо него необходимо использовать ReportManager")]
  public class Manager {
    /// <summary>
    ///   Инициализирует новый экземпляр класса <see cref = "Manager" />.
    /// </summary>
    public Manager() {
      TableEvents = new TableEvents();
      NewDocument = true;
      IsNeedParse = true;
      ShowWhenDone = true;
      Plugins = new List<PluginInfo>();
      // Only files matching this mask are probed as plugins. A file that fails to load is skipped
      // without a message.
      PluginsMask = "Ru.OutputDocumentation.*Plugin.dll";
      IsNeedMerging = true;
    }

    /// <summary>
    ///   Делать ли распознавание
    /// </summary>
    public bool IsNeedParse { get; set; }

    /// <summary>
    ///   Создавать ли новый документ.
    ///   Если НЕ создавать новый документ, надо обязательно заполнить значения переменной OutputDictionary;
    /// </summary>
    public bool NewDocument { get; set; }

    /// <summary>
    ///   Словарь с данными, которые необходимо выгрузить.
    /// </summary>
    public Dictionary<string, object> OutputDictionary { get; private set; }

    /// <summary>
    ///   Плагины для обработки
    /// </summary>
    public List<PluginInfo> Plugins { get; set; }

    /// <summary>
    ///   Показывать ли файл после создания
    /// </summary>
    public bool ShowWhenDone { get; set; }

    /// <summary>
    ///   Silent mode: don't show dialogs, configure automatically
    /// </summary>
    public bool SilentMode { get; set; }

    /// <summary>
    ///   События при создании таблицы
    /// </summary>
    public TableEvents TableEvents { get; private set; }

    /// <summary>
    ///   Определяет необходимость слияния документов перед сохранением
    /// </summary>
    public bool IsNeedMerging { get; set; }

    /// <summary>
    ///   Маска для поиска плагинов
    /// </summary>
    public string PluginsMask { get; set; }

    /// <summary>
    ///   Создает документ
    /// </summary>
    public bool CreateDocumentation(string templateName, Dictionary<string, object> outputData, string targetPath, string targetFileName, out string resultFileName, string pathFindPlugin = null) {
      // Uses a new ProgressReporter when the caller does not supply one.
      return CreateDocumentation(templateName, outputData, targetPath, targetFileName, out resultFileName, new ProgressReporter(), pathFindPlugin);
    }

    /// <summary>
    ///   Создает документ
    /// </summary>
    public bool CreateDocumentation(string templateName, Dictionary<string, object> outputData, string targetPath, string targetFileName, out string resultFileName, 
      IProgressReporter progressReporter, string pathFindPlugin = null) {
      OutputDictionary = outputData;

      // A null path means this assembly's folder. GetDirectoryName returns null for a root path,
      // so the fallback is an empty string.
      if (pathFindPlugin == null)
        pathFindPlugin = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;

      LoadPlugins(templateName, pathFindPlugin);

      if (Plugins.Count == 0)
        throw new Exception("Не найдены плагины для формирования выходной документации.\nПуть поиска плагинов:" + pathFindPlugin);

      // No enabled plugin is an error only when a new document is made and dialogs are allowed. In
      // silent mode, or when filling an existing document, the worker still runs.
      var enabledCount = Plugins.Count(plugin => plugin.IsEnabled);
      if (enabledCount == 0 && NewDocument && !SilentMode)
        throw new Exception("Не найдены доступные шаблоны для формирования выходной документации.\nФайл шаблона:" + templateName);

      var worker = new Worker();
      // ShowWhileProgress is not set here and stays false. Only the dialog's checkbox changes it.
      var pluginArgument = new PluginArgument {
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
        ProgressReporter = progressReporter
      };

      var result = worker.DoWork(SilentMode, pluginArgument, out resultFileName);
      return result;
    }

    /// <summary>
    /// The per-file failure paths differ. An assembly that cannot be loaded is skipped silently. A
    /// loaded assembly without a plugin type is also skipped. An exception while reading its types
    /// is reported by LoadFromAssembly.
    /// </summary>
    private void LoadPlugins(string templateName, string pathFindPlugin) {
      Plugins = new List<PluginInfo>();
      foreach (var plugFile in Directory.GetFiles(pathFindPlugin, PluginsMask)) {
        var file = new FileInfo(plugFile);

        var plugin = new PluginInfo();
        Assembly assembly;
        try {
          assembly = Assembly.LoadFrom(file.FullName);
        }
        catch (Exception) {
          assembly = null;
        }
        if (assembly != null && plugin.LoadFromAssembly(assembly)) {
          // Enabled only if a file named after the template with one of the plugin's extensions
          // exists. For template "Spec" and extensions "docx,xls" it checks "Spec.docx", then
          // "Spec.xls".
          plugin.CheckTemplate(templateName);

          Plugins.Add(plugin);
        }
      }
    }
  }
}
