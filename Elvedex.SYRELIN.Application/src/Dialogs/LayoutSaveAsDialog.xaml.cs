/*
 * Dialog for saving a layout under a new name, with validation done through IDataErrorInfo. The
 * indexer checks LayoutName for emptiness, length, invalid file-name characters and duplicates.
 * Duplicates are checked against the local or the global name set, depending on IsLocal. Changing
 * IsLocal re-raises LayoutName so bound views run the check again. OK closes the dialog only when
 * that check returns an empty message.
 */
using Elvedex.Common.Annotations;
using Elvedex.SYRELIN.Data.Models.Layouts;
using Ru.SYRELIN.Localization.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    public partial class LayoutSaveAsDialog : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Matches any single character that the platform forbids in file names.
        /// </summary>
        private static readonly Regex InvalidLayoutNameRegex = new Regex($"[{Regex.Escape(new string(Path.GetInvalidFileNameChars()))}]", RegexOptions.Compiled);
        private bool _isLocal = true;
        private readonly HashSet<string> _globalLayoutNames;
        private readonly HashSet<string> _localLayoutNames;

        public LayoutSaveAsDialog(IEnumerable<string> globalLayoutNames, IEnumerable<string> localLayoutNames)
        {
            InitializeComponent();
            // The names are copied into sets that use the default case-sensitive comparer, so
            // "Main" and "main" count as different names.
            _globalLayoutNames = new HashSet<string>(globalLayoutNames);
            _localLayoutNames = new HashSet<string>(localLayoutNames);
            LayoutNameTextBox.Focus();
        }

        public string LayoutName { get; set; }

        /// <summary>
        /// Closes the dialog with a result only while the name passes the checks of the indexer.
        /// </summary>
        private void OkButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Reads the indexer, which also stores its message in Error. A null or empty name
            // fails here and the dialog stays open.
            if (string.IsNullOrEmpty(this[nameof(LayoutName)]))
            {
                DialogResult = true;
            }
        }

        public bool IsLocal
        {
            get { return _isLocal; }
            set
            {
                if (_isLocal == value)
                {
                    return;
                }

                _isLocal = value;
                OnPropertyChanged();
                // The duplicate check depends on IsLocal. For example, a name that exists only
                // locally becomes valid after switching to global.
                OnPropertyChanged(nameof(LayoutName));
            }
        }

        #region IDataErrorInfo Members

        /// <summary>
        /// Checks run in order and report only the first failure, so a name that is too long and
        /// also holds a forbidden character shows only the length message.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (propertyName == nameof(LayoutName))
                {
                    if (string.IsNullOrEmpty(LayoutName))
                    {
                        Error = Ru.SYRELIN.Localization.Properties.Resources.LayoutNameCannotBeEmpty;
                    }
                    else if (LayoutName.Length > Layout.MaxNameLength)
                    {
                        Error = string.Format(Ru.SYRELIN.Localization.Properties.Resources.LayoutNameTooLong, Layout.MaxNameLength);
                    }
                    else if (InvalidLayoutNameRegex.IsMatch(LayoutName))
                    {
                        Error = Ru.SYRELIN.Localization.Properties.Resources.LayoutNameNotValid;
                    }
                    else if (IsLocal && _localLayoutNames.Contains(LayoutName))
                    {
                        Error = Ru.SYRELIN.Localization.Properties.Resources.LayoutNameLocalAlreadyExists;
                    }
                    else if (!IsLocal && _globalLayoutNames.Contains(LayoutName))
                    {
                        Error = Ru.SYRELIN.Localization.Properties.Resources.LayoutNameGlobalAlreadyExists;
                    }
                    else
                    {
                        Error = string.Empty;
                    }
                }
                else
                {
                    // Properties other than LayoutName are never reported as invalid.
                    Error = string.Empty;
                }
                return Error;
            }
        }

        /// <summary>
        /// Holds the message of the latest indexer call, not a summary across all properties.
        /// </summary>
        public string Error { get; private set; }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
