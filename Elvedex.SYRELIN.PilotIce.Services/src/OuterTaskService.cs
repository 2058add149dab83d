/*
 * Keeps a plan's list of task-to-outer-task links, serialized in the plan object's OuterTasks
 * attribute. Every change reads the whole list, edits it in memory and writes it back through
 * SaveAsync. SaveAsync skips the write when the serialized text is unchanged. The synchronous
 * interface members are not supported and throw.
 */
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.CommonServices.Services;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.PilotIce.Services.AsconApi;
using Elvedex.SYRELIN.PilotIce.Services.Stores;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.PilotIce.Services
{
	public sealed class OuterTaskService : StoreBase, IOuterTaskService
	{
		public OuterTaskService(IAsconApiFacade asconApi)
			: base(asconApi)
		{
		}

		public async Task<OuterTask[]> ReadAsync(Plan plan)
		{
			// SaveId is parsed as a Guid to find the plan object, so it must be in GUID format.
			var planObject = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));
			var outerTaskDataAttribute = planObject.GetAttribute<string>("OuterTasks");
			var tasks = Deserialize<OuterTask[]>(outerTaskDataAttribute);

			// If deserialization gives null, an empty array is returned instead.
			return tasks ?? new OuterTask[0];
		}

		public async Task AddAsync(Plan plan, string taskGuid, Id outerTaskId)
		{
			var tasks = (await ReadAsync(plan)).ToList();
			// A given pair of task guid and outer task id is stored at most once. If the pair
			// already exists, the method returns without writing.
			var task = tasks.SingleOrDefault(x => x.TaskGuid == taskGuid && x.OuterTaskId == outerTaskId);

			if (task != null)
			{
				return;
			}

			task = new OuterTask { TaskGuid = taskGuid, OuterTaskId = outerTaskId };
			tasks.Add(task);

			await SaveAsync(plan, tasks);
		}

		public async Task RemoveAsync(Plan plan, string taskGuid)
		{
			var tasks = (await ReadAsync(plan)).ToList();

			// Removes every link of this task, whatever outer task it points to.
			tasks.RemoveAll(x => x.TaskGuid == taskGuid);

			await SaveAsync(plan, tasks);
		}

		private async Task SaveAsync(Plan plan, IEnumerable<OuterTask> tasks)
		{
			var planObject = await AsconApi.SubscribeObjectAsync(new Guid(plan.SaveId));

			var planOuterTasks = planObject.GetAttribute<string>("OuterTasks");

			var planOuterTasksBuilder = AsconApi.EditObject(planObject);

			string taskJson = Serialize(tasks.ToArray());

			// Comparing serialized text avoids an edit when nothing changed, for example when
			// removing a task guid that was never linked.
			if (taskJson != planOuterTasks)
			{
				planOuterTasksBuilder.SetAttribute("OuterTasks", taskJson);
				AsconApi.Apply(planOuterTasksBuilder);
			}
		}

        public async Task<List<OuterTask>> GetOuterTasksAsync(Plan plan)
        {
            return (await ReadAsync(plan)).ToList();
        }

        public async Task AddOuterTaskAsync(Plan plan, string taskGuid, Id outerTaskId)
        {
						await AddAsync(plan, taskGuid, outerTaskId);
        }

	    public async Task RemoveOuterTaskAsync(Plan plan, string taskGuid)
	    {
				await RemoveAsync(plan, taskGuid);
			}

		public List<OuterTask> GetOuterTasksPlan(Plan plan)
		{
			throw new NotSupportedException();
		}

		public void AddOuterTask(Plan plan, string taskGuid, Id outerTaskId)
		{
			throw new NotSupportedException();
		}

		public void RemoveOuterTask(Plan plan, string taskGuid)
		{
			throw new NotSupportedException();
		}
	}
}
