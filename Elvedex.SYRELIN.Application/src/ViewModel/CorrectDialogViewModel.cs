using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Elvedex.SYRELIN.Application.Dialogs;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Data.Models;
using Ru.SYRELIN.Localization.Properties;
namespace Elvedex.SYRELIN.Application.ViewModel
{
	/// <summary>
	/// Модель представления окна настройки корректировки плана
	/// </summary>
	public class CorrectDialogViewModel : BaseViewModel
	{
		/// <summary>
		/// План
		/// </summary>
		private readonly ShortPlanViewModel _plan;
		/// <summary>
		/// Список всех работ-преемников для работ
		/// </summary>
		private readonly IDictionary<WorkViewModel, List<WorkViewModel>> _allSuccessors;
		/// <summary>
		/// Список всех работ-преемников по предельным датам для работ
		/// </summary>
		private readonly IDictionary<WorkViewModel, List<WorkViewModel>> _allBlockedSuccessors;
		/// <summary>
		/// Список игнорируемых предпочтительных зависимостей
		/// </summary>
		private readonly HashSet<ShortDependencyInfo> _skippedDependencies;
		/// <summary>
		/// Список обойденных предпочтительных зависимостей
		/// </summary>
		private readonly HashSet<ShortDependencyInfo> _removedDependencies;
		/// <summary>
		/// Признак удаления всех блокирующих зависимостей
		/// </summary>
		private bool? _removeAllBlockingDependencies;
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="CorrectDialogViewModel" />.
		/// </summary>
		/// <param name="plan">План</param>
		public CorrectDialogViewModel(ShortPlanViewModel plan)
		{
			_plan = plan;
			CorrectionDate = DateTime.Today;
			_allSuccessors = new Dictionary<WorkViewModel, List<WorkViewModel>>();
			_allBlockedSuccessors = new Dictionary<WorkViewModel, List<WorkViewModel>>();
			_skippedDependencies = new HashSet<ShortDependencyInfo>();
			_removedDependencies = new HashSet<ShortDependencyInfo>();
		}
		/// <summary>
		/// Возвращает значение, определяющее, является ли план шаблоном
		/// </summary>
		public bool IsTemplate => _plan.IsTemplate;
		/// <summary>
		/// Получает или задает дата окончания корректировки
		/// </summary>
		public DateTime CorrectionDate { get; set; }
		/// <summary>
		/// Корректирует план
		/// </summary>
		public void CorrectPlan()
		{
			// The date is moved to the next working time first. Every later step, including both
			// successor lookups, uses this adjusted value.
			CorrectionDate = _plan.Shedule.ConvertToNextWorkingTime(CorrectionDate);
			_allSuccessors.Clear();
			_allBlockedSuccessors.Clear();
			foreach (var work in _plan.TaskItems)
			{
				// Both successor maps are rebuilt for every task of the plan. Lookups below index
				// them directly and would throw for a task missing from them.
				_allSuccessors.Add(work, work.GetCriticalMovingWorks(CorrectionDate).ToList());
				_allBlockedSuccessors.Add(work, work.GetCriticalMovingBlockedWorks(CorrectionDate).ToList());
			}
			_skippedDependencies.Clear();
			_removedDependencies.Clear();
			// Null means the user has not yet chosen "apply to all", so each blocking dependency
			// is asked about on its own.
			_removeAllBlockingDependencies = null;
			// Unstarted works are moved before started ones are stretched. Dependency answers
			// given during the first pass are kept for the second.
			CorrectPlannedWorks();
			CorrectStartedWorks();
		}
		/// <summary>
		/// Корректирует сдвигаемые работы
		/// </summary>
		private void CorrectPlannedWorks()
		{
			var workForMoving = GetWorksForMoving();
			var allMovedWorks = GetWorksForCorrection(workForMoving);
			foreach (var work in allMovedWorks)
			{
				work.PreviousStartTime = work.StartTime;
				work.PreviousEndTime = work.EndTime;
				// Parent works only record their previous times. Their own dates are not assigned
				// here.
				if (!work.IsParent)
				{
					work.StartTimeCorrected = true;
					work.StartTime = CorrectionDate;
					work.PreferredStartTime = CorrectionDate;
				}
			}
		}
		/// <summary>
		/// Корректирует растягиваемые работы
		/// </summary>
		private void CorrectStartedWorks()
		{
			var workForExtending = GetWorksForExtending();
			var allExtendedWorks = GetWorksForCorrection(workForExtending);
			foreach (var work in allExtendedWorks)
			{
				work.PreviousStartTime = work.StartTime;
				work.PreviousEndTime = work.EndTime;
				if (!work.IsParent)
				{
					// The end is exclusive. Adding one day makes the work cover the whole
					// correction day, for example a correction to the 10th stretches the work to
					// the end of the 10th.
					work.Duration = work.Calendare.Schedule.GetEffort(work.StartTime, CorrectionDate.AddDays(1));
				}
			}
		}
		/// <summary>
		/// Получает список работ для сдвига
		/// </summary>
		private IEnumerable<WorkViewModel> GetWorksForMoving()
		{
			return _plan.TaskItems.Where(work => !work.IsReadOnly && !work.IsProjectActivity
				&& !work.RealStartTime.HasValue && !work.RealEndTime.HasValue && work.StartTime < CorrectionDate
				&& (!work.IsStartTimeBlockedForCorrection || work.IsParent)
				&& !work.IsEndTimeBlockedForCorrection);
		}
		/// <summary>
		/// Получает список работ для растяжения
		/// </summary>
		private IEnumerable<WorkViewModel> GetWorksForExtending()
		{
			return _plan.TaskItems.Where(work => !work.IsReadOnly && !work.IsProjectActivity
				&& !work.RealEndTime.HasValue && work.EndTime < CorrectionDate
				&& (work.RealStartTime.HasValue || work.IsStartTimeBlockedForCorrection));
		}
		/// <summary>
		/// Получает список работ для корректировки
		/// </summary>
		/// <param name="works">Список работ для корректировки</param>
		private IEnumerable<WorkViewModel> GetWorksForCorrection(IEnumerable<WorkViewModel> works)
		{
			var result = new List<WorkViewModel>();
			foreach (var work in works)
			{
				// A child is skipped when any enclosing parent, up to a project activity, cannot
				// move.
				if (work.IsChildTask && !work.ParentTask.IsProjectActivity && !CanMoveParentWork(work))
				{
					continue;
				}
				// A work is dropped if any successor it would push cannot follow. Because Any
				// stops early, successors after the first refusal are not examined.
				if (_allSuccessors[work].Any(successor => !CanMoveSuccessorWork(work, successor)))
				{
					continue;
				}
				result.Add(work);
			}
			return result;
		}
		/// <summary>
		/// Проверяет можно ли скорректировать родительскую работу
		/// </summary>
		/// <param name="work">Работа</param>
		private bool CanMoveParentWork(WorkViewModel work)
		{
			var parent = work.ParentTask;
			if (parent.IsEndTimeBlockedForCorrection)
			{
				return false;
			}
			foreach (var dependency in _skippedDependencies.Where(dependency => dependency.PredecessorTaskId == parent.TaskID))
			{
				if (_allBlockedSuccessors[work].Any(blocedSuccessor => blocedSuccessor.TaskID == dependency.FollowingTaskId))
				{
					return false;
				}
			}
			// The check walks up the hierarchy recursively and stops at a top-level work or a
			// project activity parent.
			return !parent.IsChildTask || parent.ParentTask.IsProjectActivity || CanMoveParentWork(parent);
		}
		/// <summary>
		/// Проверяет можно ли скорректировать работу-преемника
		/// </summary>
		/// <param name="work">Работа</param>
		/// <param name="successor">Работа-преемник</param>
		private bool CanMoveSuccessorWork(WorkViewModel work, WorkViewModel successor)
		{
			if (successor.IsReadOnly)
			{
				return false;
			}
			// A successor outside the blocked set is not affected by the move.
			if (_allBlockedSuccessors[work].All(blocedSuccessor => blocedSuccessor.TaskID != successor.TaskID)) // не задели
			{
				return true;
			}
			// The predecessor ids are copied because CheckAndRemoveBlockingDependencies removes
			// predecessors from the successor while they are being enumerated.
			if (new List<int>(successor.Predecessors).All(predecessorId => CheckAndRemoveBlockingDependencies(work, successor, predecessorId))) // можно отвязать все блокирующие
			{
				successor.OnPredecessorChanged();
				// The blocked set is recomputed after links are removed, so later successors are
				// checked against the new graph.
				_allBlockedSuccessors[work] = work.GetCriticalMovingBlockedWorks(CorrectionDate).ToList();
				return true;
			}
			return false;
		}
		/// <summary>
		/// Проверяет и удаляет блокирующие зависимости
		/// </summary>
		/// <param name="work">Работа</param>
		/// <param name="successor">Работа-преемник</param>
		/// <param name="predecessorId">Идентификатор работы-предшественника</param>
		private bool CheckAndRemoveBlockingDependencies(WorkViewModel work, WorkViewModel successor, int predecessorId)
		{
			var predecessor = GetPredecessorOfMovingWork(work, predecessorId);
			if (predecessor == null) // не затронула
			{
				return true;
			}
			var idsForRemove = new List<int>();
			if (_removeAllBlockingDependencies.HasValue) // если было принято решение для всех
			{
				if (!_removeAllBlockingDependencies.Value) // если запрет для всех
				{
					return false;
				}
				idsForRemove.Add(predecessor.TaskID);
			}
			else
			{
				var id = new ShortDependencyInfo(predecessor.TaskID, successor.TaskID);
				// Every answer is remembered per predecessor/successor pair, so each pair is asked
				// about at most once per correction.
				if (_skippedDependencies.Contains(id)) // если игнорится
				{
					return false;
				}
				if (_removedDependencies.Contains(id)) // если уже убрана
				{
					return true;
				}
				if (!ConfirmRemoveDependencyOnCorrection(predecessor.TaskName, successor.TaskName)) // если пользователь отменил
				{
					_skippedDependencies.Add(id);
					return false;
				}
				_removedDependencies.Add(id);
				idsForRemove.Add(predecessor.TaskID);
			}
			foreach (var idForRemove in idsForRemove)
			{
				// The current start is pinned as the preferred start before the link is removed,
				// so the successor keeps its position.
				successor.PreferredStartTime = successor.StartTime;
				successor.RemovePredecessor(idForRemove);
			}
			return true;
		}
		/// <summary>
		/// Получает сдвигаемую работу-предшественник для указанного идентификатора
		/// </summary>
		/// <param name="work">Работа</param>
		/// <param name="predecessorId">Идентификатор предшественника</param>
		private WorkViewModel GetPredecessorOfMovingWork(WorkViewModel work, int predecessorId)
        {
            // The predecessor may be the moving work itself or any of its critical successors. Any
            // other id is not affected by this move.
            return work.TaskID == predecessorId
                ? work
                : _allSuccessors[work].FirstOrDefault(successor => successor.TaskID == predecessorId);
        }
        /// <summary>
        /// Выводит диалог о разрешении на отвязывание зависимости
        /// </summary>
        /// <param name="workName">Название работы-предшественника</param>
        /// <param name="successorName">Название работы-преемника</param>
        /// <returns>Подтверждение удаления зависимости</returns>
        private bool ConfirmRemoveDependencyOnCorrection(string workName, string successorName)
		{
			var dialog = new ConflictDialog(ResourceHelper.PlanToProject(Resources.PlanCorrectionHeader, Resources.PlanCorrectionHeaderNetwork),
				string.Format(Resources.ConfirmRemoveDependencyOnCorrection, workName, successorName), Resources.BreakLink, ConflictDialogIcon.Warning, false);
			Helper.LaunchDialog(dialog);
			var result = dialog.Result == ConflictDialogResult.Action;
			// The answer is kept for the rest of this correction only when the user chose to apply
			// it to all; CorrectPlan resets it to null.
			if (dialog.IsApplyToAll)
			{
				_removeAllBlockingDependencies = result;
			}
			return result;
		}
	}
}
