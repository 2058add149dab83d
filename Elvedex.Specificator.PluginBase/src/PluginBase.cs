using System.Collections.Generic;
using Elvedex.Common.ReportServices;
using Elvedex.Specificator.PluginBase.Events;

namespace Elvedex.Specificator.PluginBase
{
    /// <summary>
    /// Базовый класс плагина формирования выходной документации: создаёт документ из шаблона,
    /// разбирает шаблон, заменяет теги данными, сохраняет и показывает результат.
    /// Сообщения о ходе работы передаются в IReportInfo, полученный при запуске, если он есть.
    /// </summary>
    public abstract class PluginBase : IReportInfo
    {
        #region Fields

        private IReportInfo _reportInfo;

        private TableEvents _tableEvents;

        #endregion

        #region Свойства

        /// <summary>
        /// Расширение выходного файла (с точкой)
        /// </summary>
        public abstract string Extension { get; }

        /// <summary>
        /// Новый документ
        /// </summary>
        public bool NewDocument { get; set; }

        /// <summary>
        /// Путь к результирующей папке
        /// </summary>
        public string TargetPath { get; set; }

        /// <summary>
        /// Имя результирующего файла (без расширения)
        /// </summary>
        public string TargetFileName { get; set; }

        /// <summary>
        /// Открыть сформированный документ по окончанию
        /// </summary>
        public bool ShowWhenDone { get; set; }

        /// <summary>
        /// Показать документ при формировании
        /// </summary>
        public bool ShowWhileProgress { get; set; }

        /// <summary>
        /// Разбирать шаблон и заменять теги
        /// </summary>
        public bool IsNeedParse { get; set; }

        /// <summary>
        /// Делать ли объединение
        /// </summary>
        public bool IsNeedMerging { get; set; }

        /// <summary>
        /// Имя сформированного файла
        /// </summary>
        public string ResultFileName { get; protected set; }

        /// <summary>
        /// Путь к файлу шаблона (без расширения)
        /// </summary>
        public string TemplateFile { get; private set; }

        /// <summary>
        /// Данные для формирования: имя тега и значение (одно значение, массив или массив массивов)
        /// </summary>
        public Dictionary<string, object> DataForOutput { get; private set; }

        /// <summary>
        /// Сообщение о ходе работы; без внешнего получателя сообщения никуда не передаются
        /// </summary>
        protected IReportInfo ReportInfo
        {
            get { return this; }
        }

        /// <summary>
        /// Флаг отмены формирования
        /// </summary>
        public bool IsCancel
        {
            get { return _reportInfo != null && _reportInfo.IsCancel; }
            set
            {
                if (_reportInfo != null)
                {
                    _reportInfo.IsCancel = value;
                }
            }
        }

        /// <summary>
        /// Ход работы неизвестен
        /// </summary>
        public bool IsIndeterminate
        {
            get { return _reportInfo != null && _reportInfo.IsIndeterminate; }
            set
            {
                if (_reportInfo != null)
                {
                    _reportInfo.IsIndeterminate = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Задаёт обработчики событий в таблицах
        /// </summary>
        /// <param name="tableEvents">Обработчики событий</param>
        public void SetTableEvents(TableEvents tableEvents)
        {
            _tableEvents = tableEvents;
        }

        /// <summary>
        /// Формирует выходной документ
        /// </summary>
        /// <param name="templateFile">Путь к файлу шаблона (без расширения)</param>
        /// <param name="dataForOutput">Данные для формирования</param>
        /// <param name="reportInfo">Получатель сообщений о ходе работы (может отсутствовать)</param>
        public void CreateDocumentation(string templateFile, Dictionary<string, object> dataForOutput, IReportInfo reportInfo)
        {
            TemplateFile = templateFile;
            DataForOutput = dataForOutput;
            _reportInfo = reportInfo;

            InitializeApplication(ShowWhileProgress);
            // Without parsing the document is the plain copy of the template.
            if (IsNeedParse)
            {
                ParseTemplate();
                ReplaceAllTag();
            }
            Save(ResultFileName);
            Show(ShowWhenDone);
        }

        #region Progress

        public void ReportProgress(int completed)
        {
            if (_reportInfo != null)
            {
                _reportInfo.ReportProgress(completed);
            }
        }

        public void ReportProgress(string info)
        {
            if (_reportInfo != null)
            {
                _reportInfo.ReportProgress(info);
            }
        }

        /// <summary>
        /// Сообщает о ходе работы; отрицательное значение означает, что ход работы неизвестен
        /// </summary>
        public void ReportProgress(int completed, string info)
        {
            if (_reportInfo == null)
            {
                return;
            }

            _reportInfo.IsIndeterminate = completed < 0;
            if (completed < 0)
            {
                _reportInfo.ReportProgress(info);
            }
            else
            {
                _reportInfo.ReportProgress(completed, info);
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Сообщает обработчикам, что ячейка таблицы заполнена значением из массива
        /// </summary>
        protected void OnTableCellComplited(TableCellComplitedEventArgs e)
        {
            if (_tableEvents != null)
            {
                _tableEvents.OnTableCellComplited(this, e);
            }
        }

        #endregion

        #region Steps

        /// <summary>
        /// Создаёт документ из шаблона и открывает его
        /// </summary>
        /// <param name="show">Показывать документ при формировании</param>
        protected abstract void InitializeApplication(bool show);

        /// <summary>
        /// Разбирает шаблон (готовит теги, разворачивает таблицы)
        /// </summary>
        protected abstract void ParseTemplate();

        /// <summary>
        /// Заменяет все теги документа значениями
        /// </summary>
        protected abstract void ReplaceAllTag();

        /// <summary>
        /// Заменяет тег значением
        /// </summary>
        protected abstract void ReplaceTag(string tag, string value);

        /// <summary>
        /// Сохраняет и закрывает документ
        /// </summary>
        protected abstract void Save(string fileName);

        /// <summary>
        /// Показывает сформированный документ
        /// </summary>
        protected abstract void Show(bool show);

        #endregion
    }
}
