/*
 * Exposes a ReportConfiguration to the configuration dialog. Each property reads and writes the
 * wrapped Config directly instead of keeping its own copy, so the dialog's edits land in the
 * object ReportManager later hands to the worker. The indexer supplies a validation message for
 * each property name.
 */
using System.Collections.Generic;
using Elvedex.SYRELIN.WpfTools.Mvvm;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.SYRELIN.Specificator.Manager.ViewModels
{
    /// <summary>
    /// Класс для работы с конфигурацией
    /// </summary>
    internal class ReportConfigurationViewModel : BaseViewModel
    {
        #region Свойства

        /// <summary>
        /// Конфигурация
        /// </summary>
        public ReportConfiguration Config { get; set; }

        /// <summary>
        /// Найденные плагины
        /// </summary>
        public IEnumerable<PluginInfo2> Plugins { get; set; }

        /// <summary>
        /// Имя файла для формирования
        /// </summary>
        public string TargetFileName
        {
            get { return Config.TargetFileName; }
            set
            {
                Config.TargetFileName = value;
                // Raised after Config is updated, so anything reading the property gets the new
                // value.
                OnPropertyChanged("TargetFileName");
            }
        }

        /// <summary>
        /// Показывать документ после формирования
        /// </summary>
        public bool IsShowWhenDone
        {
            get { return Config.ShowWhenDone; }
            set
            {
                Config.ShowWhenDone = value;
                // The view-model name differs from the wrapped Config property (ShowWhenDone), so
                // the notification uses the view-model name.
                OnPropertyChanged("IsShowWhenDone");
            }
        }

        /// <summary>
        /// Показывать форму во время формирвоания
        /// </summary>
        public bool IsShowWhileProgress
        {
            get { return Config.ShowWhileProgress; }
            set
            {
                Config.ShowWhileProgress = value;
                OnPropertyChanged("IsShowWhileProgress");
            }
        }

        /// <summary>
        /// Выбранный плагин
        /// </summary>
        public PluginInfo2 Plugin
        {
            get { return Config.Plugin; }
            set
            {
                // Unlike the other setters, this one raises no change notification. The value goes
                // straight to Config.Plugin, which DoWork2 uses.
                Config.Plugin = value;
            }
        }

        #endregion

        #region Implementation of BaseViewModel

        public override string this[string propertyName]
        {
            get
            {
                // A non-empty message from the base class wins, so the rules below only add checks
                // on top of it.
                string result = base[propertyName];
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }

                // Only these two names are validated here; any other name with no base message is
                // valid. An empty or null TargetFileName and a null Plugin each yield a message.
                switch (propertyName)
                {
                    case "TargetFileName":
                        if (string.IsNullOrEmpty(TargetFileName))
                        {
                            return "Необходимо указать имя файла";
                        }
                        break;
                    case "Plugin":
                        if (Plugin == null)
                        {
                            return "Необходимо выбрать формат отчета";
                        }
                        break;
                }

                // An empty string means the property is valid.
                return string.Empty;

            }
        }

        #endregion

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ReportConfigurationViewModel"/>
        /// </summary>
        /// <param name="config">Конфигурация</param>
        /// <param name="plugins">Плагины</param>
        public ReportConfigurationViewModel(ReportConfiguration config, IEnumerable<PluginInfo2> plugins)
        {
            Config = config;
            Plugins = plugins;
        }
    }



}
