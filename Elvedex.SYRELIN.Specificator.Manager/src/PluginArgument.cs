using System.Collections.Generic;
using Elvedex.Common.ReportServices;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.SYRELIN.Specificator.Manager
{
    /// <summary>
    /// Параметры формирования выходной документации
    /// </summary>
    public class PluginArgument
    {
        /// <summary>
        /// Индикатор работы
        /// </summary>
        public IProgressReporter ProgressReporter { get; set; }

        /// <summary>
        /// Парсить документ
        /// </summary>
        public bool IsNeedParse { get; set; }

        /// <summary>
        /// Делать ли объединение
        /// </summary>
        public bool IsNeedMerging { get; set; }

        /// <summary>
        /// Новый документ
        /// </summary>
        public bool NewDocument { get; set; }

        /// <summary>
        /// Данные для формирования
        /// </summary>
        public Dictionary<string, object> OutputDictionary { get; set; }

        /// <summary>
        /// Выбранный плагин
        /// </summary>
        public PluginInfo PluginType { get; set; }

        /// <summary>
        /// Найденные плагины
        /// </summary>
        public List<PluginInfo> Plugins { get; set; }

        /// <summary>
        /// Открыть сформированный документ по окончанию
        /// </summary>
        public bool ShowWhenDone { get; set; }

        /// <summary>
        /// Показать окно при формировании отчета
        /// </summary>
        public bool ShowWhileProgress { get; set; }

        /// <summary>
        /// Обработчики событий в таблицах
        /// </summary>
        public TableEvents TableEvents { get; set; }

        /// <summary>
        /// Имя результирующего файла
        /// </summary>
        public string TargetFileTitle { get; set; }

        /// <summary>
        /// Путь к результирующей папке
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// Путь к файлу шаблона
        /// </summary>
        public string TemplateFilePath { get; set; }
    }
}
