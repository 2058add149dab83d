using System;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.Application.ViewModel.CustomFields {
    /// <summary>
    /// A work's value of a custom field. OnValueChanged is called after each change of the value.
    /// </summary>
    public abstract class CustomFieldViewModel : BaseViewModel {
        protected CustomFieldViewModel(BaseCustomField model) {
            Model = model;
        }

        public BaseCustomField Model { get; }

        public Guid GuidId => Model.GuidId;

        public CustomFieldType FieldType => Model.FieldType;

        public Action<CustomFieldViewModel> OnValueChanged { get; set; }
    }
}
