/*
 * Backs the task journal dialog. The async factory loads the journal for one task and wraps it in
 * a TaskJournalViewModel, and SaveJournalAsync writes the edited journal back under the same task
 * id through the data source.
 */
using System.Threading.Tasks;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskJournalViewModels
{
    public class TaskJournalDialogViewModel : BaseViewModel
    {
	    private readonly TaskInfo _task;
	    private readonly ITaskJournalDataSource _dataSource;

	    /// <summary>
	    /// The constructor is private, so instances are made only by CreateAsync, which sets
	    /// TaskJournalViewModel after the load.
	    /// </summary>
	    private TaskJournalDialogViewModel(TaskInfo task, ITaskJournalDataSource dataSource)
	    {
		    _task = task;
		    _dataSource = dataSource;
	    }

	    public static async Task<TaskJournalDialogViewModel> CreateAsync(
            ITaskJournalDataSource taskJournalDataSource,
            TaskInfo task,
            SyrelinUserInfo currentUserInfo)
	    {
		    var dataSource = taskJournalDataSource;
			var newInstance = new TaskJournalDialogViewModel(task, dataSource);
		    // The load is cancelled through the navigation close token.
		    var tasJournal = await dataSource.GetTaskJournalAsync(task.Id, NavigationManager.GetOnCloseCancellationToken());
			newInstance.TaskJournalViewModel = new TaskJournalViewModel(tasJournal, currentUserInfo, task);
		    return newInstance;
	    }

	    public Task SaveJournalAsync()
	    {
		    return _dataSource.SaveTaskJournalToDataBaseAsync(
			    _task.Id,
			    TaskJournalViewModel.GetTaskJournalForSave());
	    }

	    public TaskJournalViewModel TaskJournalViewModel
	    {
		    get;
		    private set;
	    }

		public string TaskName
		{
			get => _task.Subject;
		}
    }
}
