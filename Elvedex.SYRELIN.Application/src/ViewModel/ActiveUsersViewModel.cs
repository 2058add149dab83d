using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.DatabaseCache;
using System.Windows;
namespace Elvedex.SYRELIN.Application.ViewModel
{
	/// <summary>
	/// Модель представления списка активных пользователей
	/// </summary>
	public class ActiveUsersViewModel
	{
		/// <summary>
		/// Команда для очистки списка активных пользователей
		/// </summary>
		private AsyncRelayCommand _clearActiveUsers;
		/// <summary>
		/// Сервис работы с активными пользователями
		/// </summary>
		private readonly IActiveUserService _activeUserService;
		/// <summary>
		/// Фабрика для создания команд
		/// </summary>
		private readonly CommandsFactory _commandsFactory = new CommandsFactory();
		/// <summary>
		/// План
		/// </summary>
		private readonly Plan _plan;
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ActiveUsersViewModel"/>.
		/// </summary>
		/// <param name="activeUsers">Список активных пользователей</param>
		/// <param name="plan">План</param>
		/// <param name="services">Поставщик сервисов</param>
		public ActiveUsersViewModel(IEnumerable<ActiveUser> activeUsers, Plan plan, IServiceProvider services)
		{
			// Copies the incoming sequence, so clearing this collection leaves the caller's list
			// untouched.
			ActiveUsers = new ObservableCollection<ActiveUser>(activeUsers);
			_plan = plan;
			// GetService returns null when no IActiveUserService is registered, and that failure
			// only shows up when the clear command runs.
			_activeUserService = services.GetService<IActiveUserService>();
		}
		public ObservableCollection<ActiveUser> ActiveUsers { get; }
		/// <summary>
		/// Возвращает значение, определяющее текущий пользователь является администратором
		/// </summary>
		public bool IsCurrentUserAdmin => ResourceCache.CurrentUserInfo.HasAdminRole;
		/// <summary>
		/// Возвращает команду для очистки списка активных пользователей
		/// </summary>
		public AsyncRelayCommand ClearActiveUsersCommand => _clearActiveUsers ?? (_clearActiveUsers = _commandsFactory.CreateAsyncRelayCommand(OnClearActiveUsers, CanExecute, GetType().FullName, nameof(ClearActiveUsersCommand)));
		/// <summary>
		/// Возвращает значение, определяющее, можно ли выполнить команду
		/// </summary>
		/// <returns>Можно ли выполнить команду ClearCommand</returns>
		private bool CanExecute()
		{
			// The command is enabled only while the list has users. Clearing it from code does not
			// by itself make the button re-query CanExecute.
			return ActiveUsers.Any();
		}
		/// <summary>
		/// Выполняет очистку списка активных пользователей
		/// </summary>
		private async Task OnClearActiveUsers()
		{
			// Nothing changes unless the user answers Yes.
			if (MessageBox.Show(Resources.ClearActiveUsersMessage, Resources.Warning, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
			{
				// The service call is awaited before the local list is cleared. If it throws, the
				// screen keeps showing the users, who still match the stored state.
				await _activeUserService.RemoveAllActiveUsersAsync(_plan);
				ActiveUsers.Clear();
			}
		}
	}
}
