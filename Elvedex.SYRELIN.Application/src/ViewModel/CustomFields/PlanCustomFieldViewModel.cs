using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.CustomFields {
    /// <summary>
    /// Description of a plan custom field (a column): name and type. The name must not be empty and
    /// must not be taken by another column; ReservedNames holds the names in use, this field's own
    /// included.
    /// </summary>
    public class PlanCustomFieldViewModel : BaseViewModel, IDataErrorInfo {
        private IEnumerable<string> _reservedNames;

        public PlanCustomFieldViewModel(PlanCustomField model)
            : this(model, Enumerable.Empty<string>()) {
        }

        public PlanCustomFieldViewModel(PlanCustomField model, IEnumerable<string> reservedNames) {
            Model = model;
            _reservedNames = reservedNames;
        }

        public PlanCustomField Model { get; }

        public Guid Guid => Model.GuidId;

        public string Name {
            get { return Model.Name; }
            set {
                if (Model.Name == value) {
                    return;
                }

                Model.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public CustomFieldType Type {
            get { return Model.Type; }
            set {
                if (Model.Type == value) {
                    return;
                }

                Model.Type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public IEnumerable<string> ReservedNames {
            get { return _reservedNames; }
            set {
                _reservedNames = value ?? Enumerable.Empty<string>();
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// A copy over a copy of the model, checked against the given names.
        /// </summary>
        public PlanCustomFieldViewModel Clone(IEnumerable<string> reservedNames) {
            var model = new PlanCustomField {
                Id = Model.Id,
                GuidId = Model.GuidId,
                Type = Model.Type,
                Name = Model.Name
            };
            return new PlanCustomFieldViewModel(model, reservedNames);
        }

        public string this[string columnName] {
            get {
                if (columnName != nameof(Name)) {
                    return string.Empty;
                }

                if (string.IsNullOrWhiteSpace(Name)) {
                    return Resources.FieldEmptyError;
                }

                // The field's own name is among the reserved ones, so a second occurrence means
                // another column has it.
                if (_reservedNames.Count(name => name == Name) > 1) {
                    return string.Format("{0} {1}.", Name, Resources.AlreadyExist);
                }

                return string.Empty;
            }
        }

        public string Error => this[nameof(Name)];
    }
}
