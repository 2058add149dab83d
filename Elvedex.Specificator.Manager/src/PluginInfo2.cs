using System.IO;
using System.Linq;

namespace Elvedex.Specificator.Manager {
  /// <summary>
  ///   Объект плагина V2
  /// </summary>
  public class PluginInfo2 : PluginInfo {
    /// <summary>
    /// Список шаблонов. Заполняется плагином
    /// </summary>
    public string[] Templates { get; set; }

    /// <summary>
    /// Run after LoadFromAssembly fills Extensions. Only the top folder is searched, and
    /// "Spec.docx" is listed as "Spec".
    /// </summary>
    public void LoadTemplates(string templatesPath) {
      Templates = Extensions.SelectMany(s => Directory.GetFiles(templatesPath, "*" + s, SearchOption.TopDirectoryOnly))
        .Select(Path.GetFileNameWithoutExtension).ToArray();
    }
  }
}
