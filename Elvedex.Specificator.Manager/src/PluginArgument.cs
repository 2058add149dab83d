using System.Collections.Generic;
using Elvedex.Common.ReportServices;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  ///   Описывает переданный плагину параметры
  /// </summary>
  public class PluginArgument {
    /// <summary>
    /// Carries one generation request to the Worker. The configure dialog binds to it directly, so
    /// TargetFileTitle, ShowWhenDone and ShowWhileProgress hold the user's edits, and PluginType is
    /// set on OK. ReportManager fills only the template, data, target and reporter here and leaves
    /// the other fields at their defaults.
    /// </summary>
    public IProgressReporter ProgressReporter { get; set; }
    /// <summary>
    ///   Распознавать ли файл
    /// </summary>
    public bool IsNeedParse { get; set; }

    /// <summary>
    ///   Проводить ли слияние документов перед добавлением вложений
    /// </summary>
    public bool IsNeedMerging { get; set; }

    /// <summary>
    ///   Создавать ли новый документ
    /// </summary>
    public bool NewDocument { get; set; }

    /// <summary>
    ///   Выгружаемые данные
    /// </summary>
    public Dictionary<string, object> OutputDictionary { get; set; }

    /// <summary>
    /// Выбранный тип плагина
    /// </summary>
    public PluginInfo PluginType { get; set; }

    /// <summary>
    ///   Для определения расширения
    /// </summary>
    public List<PluginInfo> Plugins { get; set; }

    /// <summary>
    ///   Показывать ли файл после создания
    /// </summary>
    public bool ShowWhenDone { get; set; }

    /// <summary>
    ///   Показывать ли окошко с прогрессбаром при создании файла
    /// </summary>
    public bool ShowWhileProgress { get; set; }

    /// <summary>
    ///   Список кастомных функций для работы с таблицами
    /// </summary>
    public TableEvents TableEvents { get; set; }

    /// <summary>
    ///   Имя файла, создаваемого плагином
    /// </summary>
    public string TargetFileTitle { get; set; }

    /// <summary>
    ///   Префикс создания файла - путь к файлу
    /// </summary>
    public string TargetPath { get; set; }

    /// <summary>
    ///   Путь к шаблону
    /// </summary>
    public string TemplateFilePath { get; set; }
  }
}
