using System.Collections.Generic;

namespace Elvedex.SYRELIN.Application.ViewModel
{
    /// <summary>
    /// Именованная группа команд и переключателей, показываемая одним элементом.
    /// </summary>
    public class CommandGroupViewModel
    {
        public CommandGroupViewModel()
        {
            Items = new List<object>();
        }

        public string Name { get; set; }

        public List<object> Items { get; set; }
    }
}
