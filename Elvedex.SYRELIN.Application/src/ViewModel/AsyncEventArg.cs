using System.Threading.Tasks;
using Elvedex.SYRELIN.Common;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Аргумент события, на которое обработчик отвечает позже: он кладёт в ResultTask задачу,
    /// результат которой ждёт отправитель.
    /// </summary>
    public class AsyncEventArg<T> : EventArg<T>
    {
        public AsyncEventArg(T data)
            : base(data)
        {
        }

        public Task<T> ResultTask { get; set; }
    }
}
