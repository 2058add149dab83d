using System;

namespace Elvedex.SYRELIN.Common
{
    /// <summary>
    /// Event arguments that carry one value; a handler may replace it to answer the sender.
    /// </summary>
    public class EventArg<T> : EventArgs
    {
        public EventArg(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
