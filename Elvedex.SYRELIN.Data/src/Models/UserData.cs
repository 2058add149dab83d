using System;

namespace Elvedex.SYRELIN.Data.Models
{
    /// <summary>
    /// Класс для хранения данных текущей учетной записи
    /// </summary>
    [Serializable]
    public class UserData
    {
        /// <summary>
        /// Логин текущей учетной записи
        /// </summary>
        public string User { set; get; }

        /// <summary>
        /// Последние данные для хранения:  адрес базы данных
        /// </summary>
        public string Data { set; get; }
    }
}
