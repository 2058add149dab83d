using Elvedex.SYRELIN.UndoRedoManager;
using Elvedex.SYRELIN.Data.Models.CustomFields;

namespace Elvedex.SYRELIN.Application.ViewModel.CustomFields {
    /// <summary>
    /// Number-valued custom field whose edits are recorded for undo, as the string field does.
    /// </summary>
    public class DoubleCustomFieldViewModel : CustomFieldViewModel {
        public DoubleCustomFieldViewModel(DoubleCustomField model)
            : base(model) {
        }

        public DoubleCustomField DoubleModel {
            get { return (DoubleCustomField) Model; }
        }

        public double DoubleValue {
            get { return DoubleModel.DoubleValue; }
            set {
                if (DoubleModel.DoubleValue != value) {
                    UndoRedoManager.UndoRedoManager.Instance().Push(x => DoubleValue = x, DoubleValue, "");
                    try {
                        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = true;
                        DoubleModel.Value = value;
                        OnValueChanged?.Invoke(this);
                        OnPropertyChanged();
                    }
                    finally {
                        UndoRedoManager.UndoRedoManager.Instance().IgnorePush = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the value and tells the view, without OnValueChanged: a sum written into a parent
        /// work does not start another pass over the parents.
        /// </summary>
        public void SetValueSilent(double value) {
            DoubleModel.Value = value;
            OnPropertyChanged(nameof(DoubleValue));
        }
    }
}
