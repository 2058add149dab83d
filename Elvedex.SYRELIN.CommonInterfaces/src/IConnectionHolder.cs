using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Провайдер подключения
    /// </summary>
    public interface IConnectionHolder
    {
        /// <summary>
        /// Получение подключения
        /// </summary>
        [NotNull]
        DbConnection GetConnection();

        /// <summary>
        /// Асинхронное получение подключения
        /// </summary>
        [NotNull]
        Task<DbConnection> GetConnectionAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Event срабатывает, когда подключение было изменено
        /// </summary>
        event System.EventHandler<ConnectionEventArgs> ConnectionChanged;

        /// <summary>
        /// Установка подключения по настройкам
        /// </summary>
        void SetConnection([NotNull] ConnectionSettings connectionSettings);

        /// <summary>
        /// Получение настроек подключения
        /// </summary>
        [CanBeNull]
        ConnectionSettings GetConnectionSettings();
    }
}
