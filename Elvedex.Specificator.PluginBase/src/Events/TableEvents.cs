using System;

namespace Elvedex.Specificator.PluginBase.Events
{
    /// <summary>
    /// Обработчики событий в таблицах, передаваемые плагину
    /// </summary>
    public class TableEvents
    {
        /// <summary>
        /// Ячейка таблицы заполнена значением из массива
        /// </summary>
        public event EventHandler<TableCellComplitedEventArgs> TableCellComplited;

        internal void OnTableCellComplited(object sender, TableCellComplitedEventArgs e)
        {
            var handler = TableCellComplited;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
