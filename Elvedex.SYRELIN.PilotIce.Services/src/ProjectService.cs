/*
 * Reads projects from Pilot objects through the API facade. GetProjectsAsync subscribes to objects
 * by id and maps each one to a Project when it is a project, or to Project.Empty when it is not.
 * GetProjectAsync wraps that call for a single id. The project tree holds one "all projects"
 * group, and the remaining synchronous operations throw NotSupportedException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public sealed class ProjectService : IProjectService
    {
        private readonly IAsconApiFacade _asconApi;

        public ProjectService(IAsconApiFacade asconApi)
        {
            _asconApi = asconApi;
        }

        public async Task<Project> GetProjectAsync(Id? id)
        {
            // A null id, a null result or an empty result all give Project.Empty, so callers never
            // receive null from this method.
            return id != null ? ((await GetProjectsAsync(new[] { id.Value }))?.FirstOrDefault() ?? Project.Empty) : Project.Empty;
        }

        public async Task<Project[]> GetProjectsAsync(Id[] ids)
        {
            var idsList = new List<System.Guid>();
            foreach (var x in ids)
            {
                idsList.Add(x.Value);
            }
            var objects = await _asconApi.SubscribeObjectsAsync(idsList);
            // The result has one entry for each object the facade returns, in the order it returns
            // them.
            var result = new Project[objects.Length];
            for (var i = 0; i < objects.Length; i++)
            {
                var dataObject = objects[i];
                var attrs = dataObject.Attributes;
                var name = attrs.GetAttribute<string>("Name");
                var code = attrs.GetAttribute<string>("Code");
                if (dataObject.GetIsProject())
                {
                    // The name falls back to the object's display name when the Name attribute is
                    // null. The code can stay null.
                    result[i] = new Project(new Id(dataObject.Id), name ?? dataObject.DisplayName, code);
                }
                else
                {
                    result[i] = Project.Empty;
                }
            }
            return result;
        }

        public async Task<List<UserRight>> GetUserRightsForProjectAsync(Id id)
        {
            return await _asconApi.GetUserRightsForObjectAsync(id);
        }

        public Project GetProject(Id? projectId)
        {
            throw new System.NotSupportedException();
        }

        public List<ITreeItem> GetProjectTreeItems()
        {
            // The tree always has a single root: a group with a null first argument and the
            // localized title for all projects.
            return new List<ITreeItem> { new ProjectGroup(null, Resources.AllProjects) };
        }

        public IEnumerable<ITreeItem> GetTreeItemChildren(Id? id)
        {
            throw new System.NotSupportedException();
        }

        public void CreateProject(Project project)
        {
            throw new System.NotSupportedException();
        }

        public void DeleteProject(Project project)
        {
            throw new System.NotSupportedException();
        }

        public void UpdateProject(Project project)
        {
            throw new System.NotSupportedException();
        }
    }
}
