/*
 * Tracks at most one edited object and consults an observer at each step. BeginEdit asks
 * permission and snapshots IStateProvider items. CommitEdit asks again, clears the edit and passes
 * the observer the snapshot, and CancelEdit restores the snapshot. AddObject and RemoveObject set
 * or clear the edited object directly, bypassing the observer and the snapshot.
 */
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Telerik.Windows.Core;

namespace Elvedex.SYRELIN.GanttControl.Tools
{
    public class ObjectEditor : PropertyChangedBase, ISyrelinObjectEditor
    {
        private object _editedObject;
        private object _editedObjectState;
        private readonly IObjectEditingObserver _editingObserver;

        public object EditedObject
        {
            get => _editedObject;
            private set
            {
                if (_editedObject == value)
                {
                    return;
                }

                _editedObject = value;
                OnPropertyChanged("EditedObject");
            }
        }

        public ObjectEditor(IObjectEditingObserver editingObserver)
        {
            _editingObserver = editingObserver;
        }

        public bool BeginEdit(object item)
        {
            // A second BeginEdit fails while another object is still being edited, and a refused
            // edit saves no state.
            if (_editedObject != null || !_editingObserver.OnObjectEditing(item))
            {
                return false;
            }

            if (item is IStateProvider stateProvider)
            {
                _editedObjectState = stateProvider.SaveState();
            }

            EditedObject = item;

            return true;
        }

        public bool CommitEdit()
        {
            if (_editedObject == null || !_editingObserver.OnObjectSaving(_editedObject))
            {
                return false;
            }

            var src = _editedObject;
            var oldState = _editedObjectState;
            // The edit is cleared before OnObjectEdited, so the observer already sees the editor
            // free and can begin another edit.
            _editedObjectState = null;
            EditedObject = null;

            _editingObserver.OnObjectEdited(src, oldState);

            return true;
        }

        /// <summary>
        /// The method returns true only when the edited object could restore its saved state;
        /// otherwise, including when nothing was being edited, it just clears and returns false.
        /// </summary>
        public bool CancelEdit()
        {
            if (_editedObject is IStateProvider provider)
            {
                provider.LoadState(_editedObjectState);
                _editedObjectState = null;
                EditedObject = null;
                return true;
            }

            _editedObjectState = null;
            EditedObject = null;
            return false;
        }

        public void AddObject(object item)
        {
            EditedObject = item;
        }

        public void RemoveObject()
        {
            EditedObject = null;
        }
    }
}
