using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvedex.Common.ErrorHandling;
using Elvedex.Specificator.PluginBase;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  ///   Объект плагина
  /// </summary>
  public class PluginInfo {
    /// <summary>
    /// Флаг передачи управления плагину (спинеру и т.д.) для того, 
    /// что бы плагин сам управлял областями спининга и отчетов о ходе работы
    /// </summary>
    public bool Async { get; set; }

    /// <summary>
    ///   Маска имени файла
    /// </summary>
    public List<string> Extensions { get; set; }

    /// <summary>
    /// Возможный форматы выходного файла
    /// </summary>
    public List<string> Formats { get; set; }

    /// <summary>
    ///   Описание плагина
    /// </summary>
    public string FriendlyName { get; set; }

    /// <summary>
    ///   Активен ли плагин
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    ///   Тип экземпляра описываемого плагина
    /// </summary>
    public Type Type { get; set; }

    /// <summary>
    ///   Проверяет,  есть ли допустимые шаблоны для плагина
    /// </summary>
    /// <param name = "fileName">Файл, для которого идет поиск возможных шаблонов</param>
    public void CheckTemplate(string fileName) {
      // Reset first, so checking against another template cannot keep an earlier true.
      IsEnabled = false;
      // Extensions is filled only by a successful LoadFromAssembly, so call this only after it
      // returned true.
      foreach (var s in Extensions)
        if (File.Exists(fileName + "." + s)) {
          IsEnabled = true;
          break;
        }
    }

    /// <summary>
    ///   Загрузить информацию из сборки
    /// </summary>
    /// <param name = "assembly">Сборка, из которой пытаемся загрузить информацию о плагине</param>
    public bool LoadFromAssembly(Assembly assembly) {
      // The first public non-abstract type carrying PluginAttribute wins. Other plugin types in
      // the same assembly are ignored.
      try {
        // Any exception while reading types is shown through Dialog.ShowMessage and turned into a
        // false result, so the assembly is skipped.
        foreach (var tt in assembly.GetTypes())
          if (tt.IsPublic && !tt.IsAbstract) {
            var attributes = tt.GetCustomAttributes(false);
            var attribute = attributes.FirstOrDefault(item => item is PluginAttribute) as PluginAttribute;

            if (attribute != null) {
              FriendlyName = attribute.FriendlyName;
              // Split on commas with no trimming. "docx,xls" gives "docx" and "xls", but "docx,
              // xls" gives " xls" with a leading space.
              Extensions = attribute.Extensions.Split(',').ToList();
              Type = tt;
              Async = attribute.Async;
              return true;
            }
          }
      }
      catch (Exception exception) {
        Dialog.ShowMessage(new Exception("Не могу загрузить плагин: " + assembly.FullName, exception));
      }
      return false;
    }
  }
}
