using System;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.Common.Annotations;

namespace Elvedex.SYRELIN.Application.Async
{
    /// <summary>
    /// Класс реализующий механизм отмены задачи с сохранением возможности последующего ее запуска
    /// с параметром
    /// </summary>
    /// <typeparam name="TParameter">Тип параметра выполняемого метода</typeparam>
    public class CancellableTask<TParameter>
    {
        /// <summary>
        /// Активная задача
        /// </summary>
        [CanBeNull]
        public Task _task;

        /// <summary>
        /// Токен источника отмены запущенной задачи
        /// </summary>
        [NotNull]
        public CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Выполняемое действие
        /// </summary>
        [NotNull]
        private Func<TParameter, CancellationToken, Task> _action;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="action">Выполняемое действие, ожидающее отмены</param>
        public CancellableTask([NotNull] Func<TParameter, CancellationToken, Task> action)
        {
            _action = action;
            // Created up front so the CancellationTokenSource property is not null before the
            // first run.
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Токен источника отмены запущенной задачи
        /// </summary>
        public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

        /// <summary>
        /// Запуск задачи с параметром на выполнение
        /// </summary>
        /// <param name="parameter">Входной параметр задачи</param>
        /// <returns>Асинхронная задача</returns>
        public async Task ExecuteAsync(TParameter parameter)
        {
            try
            {
                // The previous run is cancelled and awaited before the new one starts, so only one
                // action is tracked at a time.
                await CancelAsync();
                // A cancelled source stays cancelled, so each run gets a fresh one.
                _cancellationTokenSource = new CancellationTokenSource();
                _task = _action(parameter, _cancellationTokenSource.Token);
                // Cancellation of this run reaches the caller as OperationCanceledException;
                // within this class only CancelAsync swallows it.
                await _task;
            }
            finally
            {
                // Cleared on success, failure and cancellation alike, so a later CancelAsync
                // returns at once.
                _task = null;
            }
        }

        /// <summary>
        /// Прервать задаче
        /// </summary>
        /// <returns>Задача прерывания.</returns>
        public async Task CancelAsync()
        {
            // Read the field once: the running ExecuteAsync clears it in its finally while this
            // method awaits.
            var task = _task;
            if (task == null)
            {
                return;
            }

            try
            {
                _cancellationTokenSource.Cancel();
                // Waits until the action observes the token; an action that ignores it runs to its
                // end first. Errors other than cancellation propagate from here and from the next
                // ExecuteAsync.
                await task;
            }
            catch (OperationCanceledException)
            {
            }
        }
    }

    /// <summary>
    /// Класс реализующий механизм отмены задачи с сохранением возможности последующего ее запуска
    /// </summary>
    public class CancellableTask
    {
        /// <summary>
        /// Активная задача
        /// </summary>
        [CanBeNull]
        public Task _task;

        /// <summary>
        /// Токен источника отмены запущенной задачи
        /// </summary>
        [NotNull]
        public CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Выполняемое действие
        /// </summary>
        [NotNull]
        private readonly Func<CancellationToken, Task> _action;

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="action">Выполняемое действие, ожидающее отмены</param>
        public CancellableTask([NotNull] Func<CancellationToken, Task> action)
        {
            _action = action;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Токен источника отмены запущенной задачи
        /// </summary>
        public CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

        /// <summary>
        /// Запуск задачи на выполнение
        /// </summary>
        /// <returns>Асинхронная задача</returns>
        public async Task ExecuteAsync()
        {
            try
            {
                // Same order as the parameterised version: cancel and await the old run, then
                // start the new one.
                await CancelAsync();
                _cancellationTokenSource = new CancellationTokenSource();
                _task = _action(_cancellationTokenSource.Token);
                await _task;
            }
            finally
            {
                _task = null;
            }
        }

        /// <summary>
        /// Прервать задачу
        /// </summary>
        /// <returns>Задача прерывания.</returns>
        public async Task CancelAsync()
        {
            var task = _task;
            if (task == null)
            {
                return;
            }

            try
            {
                _cancellationTokenSource.Cancel();
                await task;
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
