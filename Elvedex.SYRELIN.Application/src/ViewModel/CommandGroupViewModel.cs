using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Именованная группа команд и переключателей, показываемая одним элементом.
    /// </summary>
    public class CommandGroupViewModel : IDisposable
    {
        public CommandGroupViewModel()
        {
            Items = new List<object>();
        }

        public string Name { get; set; }

        public List<object> Items { get; set; }

        /// <summary>
        /// Освобождает элементы группы, которым это нужно.
        /// </summary>
        public void Dispose()
        {
            foreach (IDisposable item in Items.OfType<IDisposable>())
            {
                item.Dispose();
            }
        }
    }
}
