using System.Collections.ObjectModel;
using System.Linq;
using Elvedex.SYRELIN.Application.ViewModel.CustomFields;
using Ru.SYRELIN.Localization.Properties;
using Xunit;

namespace SYRELIN.Tests.ElvedexSYRELINApplication
{
    /// <summary>
    /// Plan custom fields as their dialog adds them: each new field gets a free name, and
    /// a name taken by a standard column or another field (checked when the selection moves) holds
    /// further adding back.
    /// </summary>
    public class PlanCustomFieldsDialogViewModelTests
    {
        [Fact]
        public void NewFieldsGetFreeNamesAndATakenNameBlocksAdding()
        {
            var fields = new ObservableCollection<PlanCustomFieldViewModel>();
            var dialog = new PlanCustomFieldsDialogViewModel(fields, new[] { "Start", "Finish" }, null);

            dialog.AddCommand.Execute(null);
            dialog.AddCommand.Execute(null);
            Assert.Equal(new[] { Resources.NewCustomizableField, Resources.NewCustomizableField + " (2)" }, fields.Select(field => field.Name));

            fields[1].Name = "Start";
            dialog.SelectedField = fields[0];
            Assert.NotEqual(string.Empty, fields[1].Error);
            Assert.False(dialog.AddCommand.CanExecute(null));

            fields[1].Name = fields[0].Name;
            dialog.SelectedField = fields[0];
            Assert.NotEqual(string.Empty, fields[1].Error);

            fields[1].Name = "Cost";
            dialog.SelectedField = fields[0];
            Assert.Equal(string.Empty, fields[1].Error);
            Assert.True(dialog.AddCommand.CanExecute(null));
        }
    }
}
