/*
 * Pairs a work view model with its task data; both are set once in the constructor and cannot be
 * replaced from outside.
 */
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels
{
	public class AttachedTaskInfo
	{
		public AttachedTaskInfo(WorkViewModel work, TaskInfo taskInfo)
		{
            Work = work;
            TaskInfo = taskInfo;
		}

		public WorkViewModel Work
		{
			get;
			private set;
		}
		
		public TaskInfo TaskInfo
		{
			get;
			private set;
		}
	}
}
