using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Elvedex.SYRELIN.Application.ViewModel;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Data.Models.Permissions;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Справочник работ: правка (в режиме правки) или выбор работ для добавления в план.
    /// </summary>
    public partial class WorkDictionaryDialog : IDisposable
    {
        private readonly WorkDictionaryViewModel _viewModel;

        public WorkDictionaryDialog(WorkDictionary workDictionary, IEnumerable<Resource> resources, bool isEditMode,
            WorkDictionaryPermission workDictionaryPermission)
        {
            InitializeComponent();
            _viewModel = new WorkDictionaryViewModel(workDictionary, resources, isEditMode, workDictionaryPermission);
            ExecutorColumn.ItemsSource = resources.ToList();
            // Only the record columns follow IsReadOnly: in pick mode the works are still ticked.
            NameColumn.IsReadOnly = EffortColumn.IsReadOnly = ExecutorColumn.IsReadOnly = _viewModel.IsReadOnly;
            Title = LocalizationResources.WorkFromDictionary;
            DataContext = _viewModel;
        }

        /// <summary>
        /// Работы, отмеченные для добавления в план (после подтверждения).
        /// </summary>
        public List<WorkDictionaryRecord> SelectedWorks { get; private set; }

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            SelectedWorks = _viewModel.GetWorkToAddToPlan().ToList();
            DialogResult = true;
        }

        public void Dispose()
        {
            _viewModel.Dispose();
        }
    }
}
