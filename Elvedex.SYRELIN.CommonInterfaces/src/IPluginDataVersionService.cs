using System.Threading.Tasks;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Сервис работы с версией данных плагина 
    /// </summary>
    public interface IPluginDataVersionService
    {
        /// <summary>
        /// The plugin data version is a long number kept in the database.
        /// </summary>
        Task<long> GetDataVersionAsync();

        Task SetDataVersionAsync(long version);
    }
}
