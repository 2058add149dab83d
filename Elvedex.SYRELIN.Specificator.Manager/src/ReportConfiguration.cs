using System;
using System.IO;
using System.Reflection;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Конфигурация при формирвоании отчета
    /// </summary>
    public class ReportConfiguration
    {
        /// <summary>
        /// Путь к плагинам
        /// </summary>
        public string PluginsPath { get; set; }

        /// <summary>
        /// Делегат с методом проверки плагина
        /// </summary>
        public Func<PluginInfo2, bool> CheckPlugin { get; set; }

        /// <summary>
        /// Показать окно при формировании отчета
        /// </summary>
        public bool ShowWhileProgress { get; set; }

        /// <summary>
        /// Парсить документ
        /// </summary>
        public bool IsNeedParse { get; set; }

        /// <summary>
        /// Новый документ
        /// </summary>
        public bool NewDocument { get; set; }

        /// <summary>
        /// Маска плагинов
        /// </summary>
        public string PluginsMask { get; set; }

        /// <summary>
        /// Открыть сфромированный документ по окончанию
        /// </summary>
        public bool ShowWhenDone { get; set; }

        /// <summary>
        /// Тихий режим
        /// </summary>
        public bool SilentMode { get; set; }

        /// <summary>
        /// Обработчики событий в таблицах
        /// </summary>
        public TableEvents TableEvents { get; private set; }

        /// <summary>
        /// Делать ли объединение
        /// </summary>
        public bool IsNeedMerging { get; set; }

        /// <summary>
        /// Имя файла для формирования
        /// </summary>
        public string TargetFileName { get; set; }

        /// <summary>
        /// Путь к шаблонам
        /// </summary>
        public string TemplatesPath { get; set; }

        /// <summary>
        /// Выбранный плагин для формирования отчета
        /// </summary>
        public PluginInfo2 Plugin { get; set; }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ReportConfiguration"/>
        /// </summary>
        /// <param name="checkPlugin">Делегат для проверки возможностей плагина</param>
        public ReportConfiguration(Func<PluginInfo2, bool> checkPlugin)
        {
            // The delegate is called once per loaded plugin to set IsEnabled, so it must not be
            // null when a ReportManager is built.
            CheckPlugin = checkPlugin;
            // Templates default to the process's current directory, while plugins default to the
            // folder of this assembly; the two can differ.
            TemplatesPath = Directory.GetCurrentDirectory();
            var fileInfo = new FileInfo(Assembly.GetExecutingAssembly().Location);
            PluginsPath = fileInfo.DirectoryName ?? string.Empty;
            // This mask must stay in step with the one in Manager so both managers find the same
            // plugins.
            PluginsMask = @"Ru.OutputDocumentation.*Plugin.dll";
            TableEvents = new TableEvents();
            NewDocument = true;
            IsNeedParse = true;
            ShowWhenDone = true;
            // Unlike the other flags, the progress window is off by default.
            ShowWhileProgress = false;
            IsNeedMerging = true;
        }
    }
}
