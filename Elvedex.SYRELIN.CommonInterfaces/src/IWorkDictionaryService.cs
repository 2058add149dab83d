/*
 * Loads and saves the work dictionary, in obsolete synchronous forms and current asynchronous
 * forms.
 */
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IWorkDictionaryService
    {
        /// <summary>
        /// Obsolete marks both sync calls, so the compiler warns callers to use the async pair.
        /// </summary>
        [System.Obsolete("Нужно использовать асинхронную версию")]
        WorkDictionary GetWorkDictionary();

        [System.Obsolete("Нужно использовать асинхронную версию")]
        void SaveWorkDictionary(WorkDictionary dictionary);


        //Work

        Task<WorkDictionary> GetWorkDictionaryAsync();
        Task SaveWorkDictionaryAsync(WorkDictionary dictionary);
    }
}
