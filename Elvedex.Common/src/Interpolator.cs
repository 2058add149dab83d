using System;
using System.Collections.Generic;
using System.Linq;

namespace Elvedex.Common
{
    /// <summary>
    /// Интерполяция таблиц
    /// </summary>
    public class Interpolator
    {
        /// <summary>
        /// Контейнер с исходными данными. Ключ - X. Значение - У.
        /// </summary>
        private List<KeyValuePair<double, double>> _table;

        /// <summary>
        /// инициализация
        /// </summary>
        public Interpolator()
        {
        }


        /// <summary>
        /// инициализация исходными данными
        /// </summary>
        /// <param name="table">Таблица исходных данных</param>
        public Interpolator(IEnumerable<KeyValuePair<double, double>> table)
        {
            SetData(table);
        }

        /// <summary>
        /// Получить точку кривой методом линейной интерполяции
        /// </summary>
        /// <param name="x">X</param>
        /// <returns>Y при указанном значении X</returns>
        public double GetLinear(double x)
        {
            // The parameterless constructor leaves the table unset until SetData is called.
            if (_table == null)
                throw new NullReferenceException();
            if (_table.Count < 2)
                throw new Exception("Таблица исходных данных имеет менее двух столбцов");

            var result = 0d;

            // Points must be sorted by ascending X. Outside the range the end values are returned,
            // so there is no extrapolation.
            if (x <= _table.First().Key)
                result = _table.First().Value;
            else if (x >= _table.Last().Key)
                result = _table.Last().Value;
            else
            {
                for (var i = 1; i < _table.Count; i++)
                {
                    var prev = _table[i - 1];
                    var next = _table[i];

                    if (x >= prev.Key && x <= next.Key)
                    {
                        var dy = x - prev.Key;
                        var d = next.Key - prev.Key;
                        var ud = next.Value - prev.Value;
                        // Example with points (0, 0) and (10, 100) at x = 2.5: dy = 2.5, d = 10,
                        // ud = 100, so the result is 25.
                        var dyy = dy / d * ud;
                        result = prev.Value + dyy;
                        break;

                    }
                }
            }
            return result;
        }

        /// <summary>
        /// установить исходную таблицу
        /// </summary>
        /// <param name="table">Таблица исходных значений</param>
        public void SetData(IEnumerable<KeyValuePair<double, double>> table)
        {
            // The source is copied, so later changes to it do not affect interpolation. A null
            // table throws.
            _table = table.ToList();
        }
    }
}
