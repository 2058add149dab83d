/*
 * Shows Pilot selection dialogs through the facade and turns the first picked object into a model
 * object: a Project or ProjectGroup tree item, or task info loaded by the task service. When
 * nothing is picked, it returns null.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;

namespace Elvedex.SYRELIN.PilotIce.Services
{
    public class DialogService : IDialogService
    {
        private readonly IAsconApiFacade _asconApi;
        private readonly IResourceCacheProvider _resourceCacheProvider;
        private readonly ITaskService _taskService;


        public DialogService(IAsconApiFacade asconApi,
            IResourceCacheProvider resourceCacheProvider, ITaskService taskService)
        {
            _asconApi = asconApi;
            _resourceCacheProvider = resourceCacheProvider;
            _taskService = taskService;
        }

        public ITreeItem OpenProjectDialog(Id? selectedId)
        {
            // Only the first selected object is used.
            var obj = _asconApi.SelectObjectDialog().FirstOrDefault();
            if (obj == null)
                return null;
            var attributes = obj.Attributes;
            var name = attributes.GetAttribute<string>("Name");
            var code = attributes.GetAttribute<string>("Code");
            // A missing Name attribute falls back to DisplayName. Only projects carry the Code
            // attribute.
            return obj.GetIsProject()
                ? (ITreeItem) new Project(new Id(obj.Id), name ?? obj.DisplayName, code)
                : new ProjectGroup(new Id(obj.Id), name ?? obj.DisplayName);
        }

        public async Task<TaskInfo> OpenTaskDialogAsync(Resource resource)
        {
            var obj = _asconApi.SelectTaskDialog().FirstOrDefault();
            if (obj == null)
                return null;
            // Task details come from the task service by the picked object's id.
            return await _taskService.GetTaskInfoAsync(new Id(obj.Id));
        }
    }
}
