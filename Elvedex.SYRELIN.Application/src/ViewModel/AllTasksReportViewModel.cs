using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Reports.BaseReport;
using Resources = Ru.SYRELIN.Localization.Properties.Resources;
namespace Elvedex.SYRELIN.Application.ViewModel
{
	/// <summary>
	/// Модель отбражения для формирования и просмотра отчетных форм по селекции всех работ пользователя
	/// </summary>
	public class AllTasksReportViewModel : BaseViewModel
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="AllTasksReportViewModel"/>.
		/// </summary>
		/// <param name="allTasks">Список всех работ пользователей</param>
		public AllTasksReportViewModel(List<Work> allTasks)
		{
			// This must be set before LoadReports, because the task list is exported into the MEF
			// container as a value that report parts can import.
			_allTasks = allTasks;
			LoadReports();
			// The default report is matched by its localized description, so ActiveReport is null
			// when no plug-in has that text.
			ActiveReport = Reports.FirstOrDefault(rep => rep.Description == Resources.AllWorksForSelectedResources);
			ShowWhenDone = true;
		}
		/// <summary>
		/// Отображение формы просмотра отчета при готовности
		/// </summary>
		public bool ShowWhenDone { get; set; }
		/// <summary>
		/// Получает или задает коллекцию отчетов плана
		/// </summary>
		[ImportMany(typeof(IReport))]
		public IEnumerable<IReport> Reports { get; set; }
		/// <summary>
		/// Получает или задает активный отчет
		/// </summary>
		public IReport ActiveReport { get; set; }
		/// <summary>
		/// Загружает отчеты
		/// </summary>
		/// <exception cref="T:System.IO.DirectoryNotFoundException">директория отчетов не найдена</exception>
		/// <exception cref="T:System.Exception">Список отчетов пустой</exception>
		private void LoadReports()
		{
			// Plug-ins are searched for only next to this assembly, not in the working directory.
			var folderName = Path.GetDirectoryName(GetType().Assembly.Location);
			if (string.IsNullOrEmpty(folderName))
			{
				throw new DirectoryNotFoundException(Resources.DirectoryNotFoundExceptionReportBuilder);
			}
			var aggregateCatalog = new AggregateCatalog();
			// Only files matching Elvedex.SYRELIN.Reports.*.dll are scanned for IReport exports.
			aggregateCatalog.Catalogs.Add(new DirectoryCatalog(folderName, "Elvedex.SYRELIN.Reports.*.dll"));
			var container = new CompositionContainer(aggregateCatalog);
			container.ComposeExportedValue(_allTasks);
			try
			{
				container.ComposeParts(this);
			}
			catch (ReflectionTypeLoadException ex)
			{
				// The loader messages are joined one per line, because the outer exception alone
				// does not say which type failed to load.
				var message = ex.LoaderExceptions.Aggregate(string.Empty, (s, exception) => s + exception.Message + Environment.NewLine);
				throw new Exception(message, ex);
			}
			// An empty plug-in folder is treated as an error, so the dialog never opens without
			// reports.
			if (!Reports.Any())
			{
				throw new Exception(Resources.ReportBuilderNotFoundException);
			}
		}
		/// <summary>	Список всех работ	</summary>
		private readonly List<Work> _allTasks;
	}
}
