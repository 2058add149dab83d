/*
 * View model for the report settings dialog. Its properties read and write the ReportConfiguration
 * directly and raise change notifications, and its indexer adds required-field checks for the file
 * name and the chosen plugin on top of the base class's validation.
 */
using System.Collections.Generic;
using Elvedex.Common.WpfTools.Mvvm;

namespace Elvedex.Specificator.Manager.ViewModels {
  class ReportConfigurationViewModel : BaseViewModel {
    public ReportConfigurationViewModel(ReportConfiguration config, IEnumerable<PluginInfo2> plugins) {
      Config = config;
      Plugins = plugins;
    }

    public ReportConfiguration Config { get; set; }

    public IEnumerable<PluginInfo2> Plugins { get; set; }

    public string TargetFileName {
      get { return Config.TargetFileName; }
      set {
        Config.TargetFileName = value;
        OnPropertyChanged("TargetFileName");
      }
    }

    public bool IsShowWhenDone {
      get { return Config.ShowWhenDone; }
      set {
        Config.ShowWhenDone = value;
        OnPropertyChanged("IsShowWhenDone");
      }
    }

    public bool IsShowWhileProgress {
      get { return Config.ShowWhileProgress; }
      set {
        Config.ShowWhileProgress = value;
        OnPropertyChanged("IsShowWhileProgress");
      }
    }

    public PluginInfo2 Plugin {
      get { return Config.Plugin; }
      set { Config.Plugin = value; }
    }

    public override string this[string propertyName] {
      get {
        // A non-empty message from the base check wins; the local checks run only when the base
        // reports nothing, and an empty string means valid.
        var baseResult = base[propertyName];
        if (!string.IsNullOrEmpty(baseResult))
          return baseResult;

        switch (propertyName) {
          case "TargetFileName":
            if (string.IsNullOrEmpty(TargetFileName)) {
              return "Необходимо указать имя файла";
            }
            break;
          case "Plugin":
            // Config.Plugin is already null after the plugin scan when no plugin was enabled, so
            // this message shows at once.
            if (Plugin == null) {
              return "Необходимо выбрать формат отчета";
            }
            break;
        }
        return string.Empty;
      }
    }
  }
}
