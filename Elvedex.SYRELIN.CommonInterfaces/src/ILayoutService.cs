using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models.Layouts;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    /// Layouts are templates that store and restore display settings per layout type.
    /// </summary>
    public interface ILayoutService
    {
        /// <summary>
        /// Получить шаблоны раскладки для указанного типа раскладки
        /// </summary>
        Task<List<Layout>> GetLayoutsAsync(LayoutType layoutType);

        /// <summary>
        /// Создать новую раскладку текущего пользователя и сохранить текущие настройки
        /// </summary>
        Task<Layout> CreateLayoutAsync(LayoutType layoutType, string name, bool isLocal);

        /// <summary>
        /// Обновить существующую раскладку действующими настройками
        /// </summary>
        Task UpdateLayoutAsync(Layout layout);

        /// <summary>
        /// Применить шаблон раскладки
        /// </summary>
        Task ApplyLayoutAsync(Layout layout);

        /// <summary>
        /// Удалить шаблон раскладки
        /// </summary>
        Task DeleteLayoutAsync(Layout layout);
    }
}
