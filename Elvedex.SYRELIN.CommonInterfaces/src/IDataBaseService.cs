using System;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Сервис базы данных
    /// </summary>
    public interface IDataBaseService
    {
        /// <summary>
        /// Returns the name of the current database.
        /// </summary>
        string GetDataBaseName();

        /// <summary>
        /// Использование функционала модуля учёта рабочего времени?
        /// </summary>
        bool IsUsingTimeKeeperMode { get; }


        /// <summary>
        /// Raised by RaisePluginUnload so subscribers can release plugin resources.
        /// </summary>
        event Action PluginUnload;

        void RaisePluginUnload();
    }
}
