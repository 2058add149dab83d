using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    /// <summary>
    ///     Кэш ресурсов - записи ресурсов из SYRELIN_RESOURCES
    /// </summary>
    public interface IResourceCacheProvider
    {
        /// <summary>
        /// Информация о текущем пользователе из SYRELIN_USER_INFO
        /// </summary>
        SyrelinUserInfo CurrentUserInfo { get; }

        /// <summary>
        /// The Resource record of the current user; check CurrentUserLoaded before reading it.
        /// </summary>
        Resource CurrentUser { get; }

        ResourceId CurrentUserId { get; }

        /// <summary>
        /// Загружен ли текущий пользователь
        /// </summary>
        bool CurrentUserLoaded { get; }

        /// <summary>
        /// Полное дерево всех ресурсов, доступное для чтения всем пользователям
        /// </summary>
        List<Resource> AllResourcesTree { get; }

        /// <summary>
        /// Полный список всех ресурсов из таблицы
        /// </summary>
        List<Resource> AllResourcesList { get; }

        /// <summary>
        /// Загружены ли ресурсы
        /// </summary>
        bool ResourcesLoaded { get; }

        /// <summary>
        /// Перечитывает информацию о пользователе
        /// </summary>
        Task RefreshCurrentUserInfoAsync();

        /// <summary>
        /// Перечитывает информацию о ресурсах
        /// </summary>
        Task RefreshResourcesAsync();

        /// <summary>
        /// Overloads look up by id, by nullable id or by Guid.
        /// </summary>
        Resource GetResourceById(ResourceId resourceId);
        Resource GetResourceByGuId(System.Guid resourceGuid);

        /// <summary>
        /// This overload accepts a null id.
        /// </summary>
        Resource GetResourceById(ResourceId? resourceId);

        /// <summary>
        /// Очищает кэширование перед обновлением, используется при цикле обновления списка ресурсов
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Replaces the cached user rights with the given list.
        /// </summary>
        void UpdateUserRights(List<UserRight> userRights);

        /// <summary>
        /// Returns null when no department id is found for the resource.
        /// </summary>
        ResourceId? GetResourceDepartmentId(Resource resource);
    }
}
