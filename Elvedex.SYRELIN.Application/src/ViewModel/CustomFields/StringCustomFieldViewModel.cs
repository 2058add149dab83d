/*
 * String-typed custom field view model whose setter records the old value for undo before it
 * writes the new value to the model.
 */
using Elvedex.SYRELIN.UndoRedoManager;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.Application.ViewModel.CustomFields {
    public class StringCustomFieldViewModel : CustomFieldViewModel {
        public StringCustomFieldViewModel(StringCustomField model)
            : base(model) {
        }

        public StringCustomField StringModel {
            get { return (StringCustomField) Model; }
        }

        public string StringValue {
            get { return StringModel.StringValue; }
            set {
                // The new value is compared with SerializedValue rather than with StringValue.
                if (StringModel.SerializedValue != value) {
                    // Pushes the old value along with a setter lambda, so an undo goes back
                    // through this same setter.
                    UndoRedoManager.UndoRedoManager.Instance().Push(x => StringValue = x, StringValue, "");
                    try {
                        // IgnorePush stops any pushes that handlers raise while the value changes,
                        // and finally clears the flag even if a handler throws.
                        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                        StringModel.Value = value;
                        OnValueChanged?.Invoke(this);
                        OnPropertyChanged();
                    }
                    finally {
                        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                    }
                }
            }
        }
    }
}
