/*
 * Asks for a new plan or template name when the current one clashes with an existing one, and
 * checks the name as it is entered. The dialog is its own data context: the title, the info line
 * and the bound NewName come from the dialog itself. Its IDataErrorInfo indexer rejects an empty
 * name and any name in the caller's set of existing names. OK closes the dialog only when that
 * check passes. A separate helper fills the static PlansInfo dictionary, with templates or with
 * actual plans depending on the plan state.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.SYRELIN.Data.Models;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Common.Helpers;
using Elvedex.SYRELIN.Application.Navigation;
using Elvedex.SYRELIN.Application.ViewModel;
using LocalizationResources = Ru.SYRELIN.Localization.Properties.Resources;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for NewPlanNameDialog.xaml
    /// </summary>
    public partial class NewPlanNameDialog : IDataErrorInfo
    {
        private string _windowTitle;
        private string _windowInfo;

        /// <summary>
        /// Supplied by the caller. Case sensitivity of the clash check depends on the comparer the
        /// caller gave this set.
        /// </summary>
        private HashSet<string> _existingPlanNames; // имена планов (шаблонов), которые могут конфликтовать

        public NewPlanNameDialog(PlanInfo planInfo, HashSet<string> existingPlanNames)
        {
            // NewName and the messages are set before InitializeComponent and before DataContext
            // is assigned, so the bindings read their final values when first evaluated.
            NewName = planInfo.Name;
            _existingPlanNames = existingPlanNames;
            InitStringMessages(planInfo);
            
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>Заголовок окна</summary>
        public string WindowTitle { get { return _windowTitle; } }
        /// <summary>На информационной строке (конфликтующее имя и предложение ввести новое имя)</summary>
        public string WindowInfo { get { return _windowInfo; } }
        /// <summary>Новое имя плана или шаблона</summary>
        public string NewName { get; set; }
        /// <summary>Словарь существующих планов или шаблонов</summary>
        public static PlanInfoDictionary PlansInfo { get; set; }

        #region ================== Event Handlers ======================================

        private void OkOnClick(object sender, RoutedEventArgs e)
        {
            // The name is accepted only when the validation finds no error.
            if (string.IsNullOrEmpty(this[nameof(NewName)]))
            {
                DialogResult = true;
            }
        }

        private void NewPlanNameDialogOnLoaded(object sender, RoutedEventArgs e)
        {
            // Focuses the name box and selects the proposed name, so typing replaces it at once.
            txtName.Focus();
            txtName.SelectAll();
        }

        #endregion

        #region ================== Helpers =============================================

        /// <summary>
        /// Templates are fetched asynchronously through the navigation manager's services. Other
        /// plans reuse the cached ActualPlansInfo. The result goes into the static PlansInfo, which
        /// is shared by all instances.
        /// </summary>
        private async Task InitPlansInfoAsync(PlanInfo planInfo)
        {
            if (planInfo.State == PlanState.Template)
            {
                PlansInfo = await PlanListViewModel.GetTemplateInfoDictionaryAsync(NavigationManager.Instance.Services); // словарь существующих шаблонов
            }
            else
            {
                PlansInfo = PlanListViewModel.ActualPlansInfo; // словарь существующих актуализированных планов
            }
        }

        private void InitStringMessages(PlanInfo planInfo)
        {
            // Only the Template state picks the template wording. Every other state uses the plan
            // wording passed through PlanToProject.
            if (planInfo.State == PlanState.Template)
            {
                _windowTitle = LocalizationResources.TemplateAlreadyExist;
                _windowInfo = LocalizationResources.SelectNewTemplateName;
            }
            else
            {
                _windowTitle = LocalizationResources.PlanAlreadyExist.PlanToProject(LocalizationResources.PlanAlreadyExistNetwork);
                _windowInfo = LocalizationResources.SelectNewPlanName.PlanToProject(LocalizationResources.SelectNewPlanNameNetwork);
            }
        }

        #endregion

        #region =========================== IDataErrorInfo Members ==================================================

        /// <summary>
        /// For NewName, returns an error text or an empty string. An empty string means the value
        /// is valid. For example, with existing names {"A"}, entering "A" yields the
        /// choose-another-name message. Any other column name is always valid.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if (columnName != null && columnName == nameof(NewName))
                {
                    // Null and empty are both rejected.
                    if (string.IsNullOrEmpty(NewName))
                        return LocalizationResources.EnterValue; // Введите значение
                    if (_existingPlanNames.Contains(NewName))
                        return LocalizationResources.SelectPlanName.PlanToProject(LocalizationResources.SelectPlanNameNetwork); // Пожалуйста, выберите другое имя
                }
                else
                {
                    return string.Empty;
                }

                return string.Empty;
            }
        }

        public string Error { get; private set; }
        #endregion
    }
}
