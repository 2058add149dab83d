using System;
using System.Collections.Generic;

namespace Elvedex.Common.ReportServices
{
    /// <summary>
    /// отчетность о прохождении процесса.
    /// </summary>
    public interface IProgressReporter
    {
        /// <summary>
        /// Ошибки, если есть
        /// </summary>
        List<Exception> Errors { get; }

        /// <summary>
        /// Флаг содержит ли процесс ошибки
        /// </summary>
        bool HasErrors { get; }

        /// <summary>
        /// флаг отмены выполнения процесса
        /// </summary>
        bool IsCancel { get; }

        /// <summary>
        /// Результат обработки
        /// </summary>
        object Result { get; set; }

        /// <summary>
        /// отмена выполнения
        /// </summary>
        void Cancel();

        /// <summary>
        /// выполнение процесса в потоке.
        /// </summary>
        /// <param name="reportAction">процесс</param>
        void Start(Action<IProgressReporter, IReportInfo> reportAction);

        /// <summary>
        /// выполнение процесса в потоке.
        /// </summary>
        /// <param name="reportAction">Действие с информацией об отчетности</param>
        /// <param name="argument">аргумент в отчет</param>
        void Start<TArg>(Action<IProgressReporter, IReportInfo, TArg> reportAction, TArg argument);
    }
}
