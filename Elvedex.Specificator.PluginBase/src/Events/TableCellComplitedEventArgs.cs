using System;

namespace Elvedex.Specificator.PluginBase.Events
{
    /// <summary>
    /// Данные события заполнения ячейки таблицы значением из массива
    /// </summary>
    public class TableCellComplitedEventArgs : EventArgs
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="TableCellComplitedEventArgs"/>
        /// </summary>
        /// <param name="cell">Заполненная ячейка документа</param>
        /// <param name="row">Номер строки в таблице</param>
        /// <param name="column">Номер столбца в строке</param>
        /// <param name="index">Индекс элемента массива</param>
        /// <param name="tagName">Имя тега (массива)</param>
        public TableCellComplitedEventArgs(object cell, int row, int column, int index, string tagName)
        {
            Cell = cell;
            Row = row;
            Column = column;
            Index = index;
            TagName = tagName;
        }

        /// <summary>
        /// Заполненная ячейка документа
        /// </summary>
        public object Cell { get; private set; }

        /// <summary>
        /// Номер строки в таблице
        /// </summary>
        public int Row { get; private set; }

        /// <summary>
        /// Номер столбца в строке
        /// </summary>
        public int Column { get; private set; }

        /// <summary>
        /// Индекс элемента массива
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Имя тега (массива)
        /// </summary>
        public string TagName { get; private set; }
    }
}
