/*
 * Drives the dialog that edits plan custom fields: it holds the field list, the selected field and
 * a shared pool of names that a field must not reuse. The constructor copies the given reserved
 * names twice: once into the pool, and once into a standard-column list from which the current
 * field names are removed. UpdateReservedNames rebuilds the pool from the standard-column names
 * plus every field name, then hands that same collection to each field. It runs when the selection
 * changes, after an add and after a remove. Add and remove are relay commands from a factory that
 * Dispose tears down.
 */
using Elvedex.SYRELIN.WpfTools.Commands;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.CommonInterfaces;
using Elvedex.SYRELIN.Data.Models.CustomFields;
using IMessageBoxService = Elvedex.SYRELIN.CommonInterfaces.IMessageBoxService;

namespace Elvedex.SYRELIN.Application.ViewModel.CustomFields {
    public class PlanCustomFieldsDialogViewModel : BaseViewModel, IDisposable {
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private readonly IMessageBoxService _messageBoxService;
        private bool _isReadOnly;
        private ObservableCollection<PlanCustomFieldViewModel> _fields;
        private ObservableCollection<string> _reservedNames;
        /// <summary>
        /// Holds the reserved names that are not field names at construction, and is treated as the
        /// fixed set of standard column names.
        /// </summary>
        private readonly ObservableCollection<string> _reservedStandartColumnNames;
        private PlanCustomFieldViewModel _selectedField;

        public PlanCustomFieldsDialogViewModel(ObservableCollection<PlanCustomFieldViewModel> fields, IEnumerable<string> reservedNames, IMessageBoxService messageBoxService) {
            _messageBoxService = messageBoxService;
            _fields = fields;
            _reservedNames = new ObservableCollection<string>(reservedNames);
            // Reads through Fields, which already returns _fields; it is null when there are no
            // fields.
            _selectedField = Fields.FirstOrDefault();
            _reservedStandartColumnNames = new ObservableCollection<string>(reservedNames);
            // Remove drops only the first occurrence, so a name that is listed twice stays in the
            // list once.
            foreach (var f in fields) {
                _reservedStandartColumnNames.Remove(f.Name);
            }


            AddCommand = _commandsFactory.CreateRelayCommand(o => OnAddProjectCommand(), o => CanExecuteAddProjectCommand());
            RemoveCommand = _commandsFactory.CreateRelayCommand(o => OnRemoveProjectCommand(), o => CanExecuteRemoveProjectCommand());
        }

        public ObservableCollection<PlanCustomFieldViewModel> Fields {
            get { return _fields; }
            set {
                _fields = value;
                OnPropertyChanged(nameof(Fields));
            }
        }

        public PlanCustomFieldViewModel SelectedField {
            get { return _selectedField; }
            set {
                _selectedField = value;
                // Changing the selection rebuilds the pool, so each field's name check sees the
                // current names of all fields.
                UpdateReservedNames();
                OnPropertyChanged(nameof(SelectedField));
            }
        }

        public bool IsReadOnly {
            get { return _isReadOnly; }
            set {
                _isReadOnly = value;
                OnPropertyChanged(nameof(IsReadOnly));
            }
        }

        public RelayCommand AddCommand { get; private set; }

        private void OnAddProjectCommand() {
            // Adds the current field names to the pool, then replaces the pool with a
            // de-duplicated copy; the new field and, after UpdateReservedNames, every field share
            // that new instance.
            foreach (var name in Fields.Select(x => x.Name)) {
                _reservedNames.Add(name);
            }
            _reservedNames = new ObservableCollection<string>( _reservedNames.Distinct());
            // A new field always starts as a String type with a fresh Guid.
            var newField = new PlanCustomFieldViewModel(new PlanCustomField() { GuidId = Guid.NewGuid(), Name = GenericNewName(_reservedNames), Type = CustomFieldType.String }, _reservedNames);
            Fields.Add(newField);
            UpdateReservedNames();
        }

        /// <summary>
        /// Each reserved name that starts with the new-field prefix counts as the first run of
        /// digits found anywhere in it, or as 1 if it has none. With reserved names "prefix" and
        /// "prefix (3)" the counts are [1, 3], so the result is "prefix (4)". If no reserved name
        /// starts with the prefix, the bare prefix is returned.
        /// </summary>
        private string GenericNewName(ObservableCollection<string> reservedNames) {
            var newFieldSuffixRegex = new Regex(@"\d+", RegexOptions.Compiled);
            var indexes = reservedNames
                .Where(name => name.StartsWith(Resources.NewCustomizableField))
                .Select(name => {
                    int i;
                    return int.TryParse(newFieldSuffixRegex.Match(name).Value, out i) ? i : 1;
                })
                .ToList();

            return indexes.Count == 0
                ? Resources.NewCustomizableField
                : $"{Resources.NewCustomizableField} ({indexes.Max() + 1})";
        }

        public RelayCommand RemoveCommand { get; private set; }

        private void OnRemoveProjectCommand() {
            // The field is removed only on Yes, but the pool is rebuilt either way.
            var message = string.Format(Ru.SYRELIN.Localization.Properties.Resources.RemoveCustomField, SelectedField.Name);
            if (_messageBoxService.ShowQuestion(Ru.SYRELIN.Localization.Properties.Resources.RemoveCustomFieldTitle, message) ==
                MessageBoxResult.Yes) Fields.Remove(SelectedField);
            UpdateReservedNames();
        }

        private void UpdateReservedNames() {
            _reservedNames.Clear();
            foreach (var name in _reservedStandartColumnNames) {
                _reservedNames.Add(name);
            }
            foreach (var field in Fields) {
                _reservedNames.Add(field.Name);
            }

            foreach (var field in Fields) {
                field.ReservedNames = _reservedNames;
            }
        }

        private bool CanExecuteRemoveProjectCommand() {
            // Enabled only when a field is selected and no field returns anything but an empty
            // string from the indexer with key "Name"; a null result counts as non-empty and
            // disables the command.
            return SelectedField != null && Fields.Count(x => x["Name"] != string.Empty) == 0;
        }

        private bool CanExecuteAddProjectCommand() {
            // Adding is blocked while any field returns a non-empty string from its "Name"
            // indexer.
            return Fields.Count(x => x["Name"] != string.Empty) == 0;
        }

        public void Dispose() {
            _commandsFactory.DisposeCommands();
        }
    }
}
