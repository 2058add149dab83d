/*
 * Contract for projects identified by Id. It reads one or many projects asynchronously, gets user
 * rights and builds tree items for display. Create, delete and update are synchronous. GetProject
 * is obsolete, and GetProjectAsync replaces it with the same nullable Id parameter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IProjectService
    {
        #region Obsolete methods

        [Obsolete("Нужно использовать асинхронную версию")]
        Project GetProject(Id? projectId);

        #endregion

        #region Actual methods

        Task<List<UserRight>> GetUserRightsForProjectAsync(Id id);

        List<ITreeItem> GetProjectTreeItems();

        IEnumerable<ITreeItem> GetTreeItemChildren(Id? id);

        void CreateProject(Project project);

        void DeleteProject(Project project);

        void UpdateProject(Project project);

        Task<Project> GetProjectAsync(Id? id);

        Task<Project[]> GetProjectsAsync(Id[] ids);
        #endregion
    }
}
