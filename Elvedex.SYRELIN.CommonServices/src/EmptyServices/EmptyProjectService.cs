/*
 * Stands in for IProjectService without a data store. Most reads return empty projects, lists or
 * arrays. Create, update and delete do nothing. The async rights query wraps the synchronous one
 * in a completed task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.CommonServices.EmptyServices
{
    public class EmptyProjectService: IProjectService
    {
        /// <summary>
        /// Ignores projectId, including null, and builds a new EmptyProject on every call, so two
        /// calls never return the same object.
        /// </summary>
        public Project GetProject(Id? projectId)
        {
            return new EmptyProject();
        }

        public List<UserRight> GetUserRightsForProject(Id id)
        {
            return new List<UserRight>();
        }

        public List<ITreeItem> GetProjectTreeItems()
        {
            return new List<ITreeItem>();
        }

        public IEnumerable<ITreeItem> GetTreeItemChildren(Id? id)
        {
            return null;
        }

        public void CreateProject(Project project)
        {}

        public void UpdateProject(Project project)
        {}

        public void DeleteProject(Project project)
        {}


        /// <summary>
        /// Returns Project.Empty rather than a new EmptyProject as GetProject does, so the sync and
        /// async paths may hand back different objects.
        /// </summary>
        public Task<Project> GetProjectAsync(Id? id)
        {
            return Task.FromResult(Project.Empty);
        }

        public Task<Project[]> GetProjectsAsync(Id[] ids)
        {
            return Task.FromResult(new Project[]{});
        }

        public Task<List<UserRight>> GetUserRightsForProjectAsync(Id id)
        {
            // Delegates to the synchronous method, so both return a new empty list and stay in
            // step if that method changes.
            return Task.FromResult(GetUserRightsForProject(id));
        }
    }
}
