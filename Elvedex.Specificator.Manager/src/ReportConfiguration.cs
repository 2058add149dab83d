using System;
using System.IO;
using System.Reflection;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  /// Settings shared by ReportManager, the configuration dialog and the Worker. The dialog writes
  /// the file name, plugin and both display flags straight into this instance.
  /// </summary>
  public class ReportConfiguration {
    public ReportConfiguration(Func<PluginInfo2, bool> checkPlugin) {
      // ReportManager calls this for every loaded plugin to set IsEnabled, so it must not be null.
      CheckPlugin = checkPlugin;
      // Captures the process current directory at construction. Later changes to the current
      // directory do not move TemplatesPath.
      TemplatesPath = Directory.GetCurrentDirectory();
      PluginsPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
      PluginsMask = "Ru.OutputDocumentation.*Plugin.dll";
      TableEvents = new TableEvents();
      NewDocument = true;
      IsNeedParse = true;
      ShowWhenDone = true;
      ShowWhileProgress = false;
      IsNeedMerging = true;
    }

    /// <summary>
    /// Путь к плагинам
    /// </summary>
    public string PluginsPath { get; set; }

    /// <summary>
    /// Делегат для проверки доступности плагина
    /// </summary>
    public Func<PluginInfo2, bool> CheckPlugin { get; set; }

    /// <summary>
    ///   Показывать ли окошко с прогрессбаром при создании файла
    /// </summary>
    public bool ShowWhileProgress { get; set; }

    /// <summary>
    /// Распознавать ли файл
    /// </summary>
    public bool IsNeedParse { get; set; }

    /// <summary>
    /// Создавать ли новый документ
    /// </summary>
    public bool NewDocument { get; set; }

    /// <summary>
    /// Маска для поиска плагинов
    /// </summary>
    public string PluginsMask { get; set; }

    /// <summary>
    /// Показывать ли файл после создания
    /// </summary>
    public bool ShowWhenDone { get; set; }

    /// <summary>
    ///   Silent mode: don't show dialogs, configure automatically
    /// </summary>
    public bool SilentMode { get; set; }

    /// <summary>
    /// Список кастомных функций для работы с таблицами
    /// </summary>
    public TableEvents TableEvents { get; private set; }

    /// <summary>
    /// Определяет необходимость слияния документов перед добавлением созданного файла в целевой
    /// </summary>
    public bool IsNeedMerging { get; set; }

    /// <summary>
    /// Имя файла, создаваемого плагином
    /// </summary>
    public string TargetFileName { get; set; }

    /// <summary>
    /// Путь к шаблонам. Плагины сами ищут в нем файлы с разными расширениями
    /// </summary>
    public string TemplatesPath { get; set; }

    /// <summary>
    /// Плагин, с помощью которого необходимо создать отчет
    /// </summary>
    public PluginInfo2 Plugin { get; set; }
  }
}
