/*
 * Holds the state of a drag-and-drop in progress: the item being dragged, the item under the
 * pointer, where relative to it the drop would land, and a drop index. The two object properties
 * and the drop position raise change notifications through ViewModelBase only when the new value
 * differs, so repeated identical sets do not refresh bindings. DropIndex is a plain auto-property
 * and notifies nothing.
 */
namespace Elvedex.SYRELIN.GanttControl.Tools
{
    using Telerik.Windows.Controls;

    public class DropIndicationDetails : ViewModelBase
    {
        #region Fields

        private object _currentDraggedItem;

        private DropPosition _currentDropPosition;

        private object _currentDraggedOverItem;

        #endregion

        #region Public Properties

        public object CurrentDraggedOverItem
        {
            get
            {
                return _currentDraggedOverItem;
            }

            set
            {
                // The object properties compare by reference, so a distinct object that is equal
                // in content still counts as a change.
                if (_currentDraggedOverItem == value)
                {
                    return;
                }

                _currentDraggedOverItem = value;
                OnPropertyChanged("CurrentDraggedOverItem");
            }
        }

        public int DropIndex { get; set; }

        public DropPosition CurrentDropPosition
        {
            get
            {
                return _currentDropPosition;
            }

            set
            {
                if (_currentDropPosition == value)
                {
                    return;
                }

                _currentDropPosition = value;
                OnPropertyChanged("CurrentDropPosition");
            }
        }

        public object CurrentDraggedItem
        {
            get
            {
                return _currentDraggedItem;
            }

            set
            {
                if (_currentDraggedItem == value)
                {
                    return;
                }

                _currentDraggedItem = value;
                OnPropertyChanged("CurrentDraggedItem");
            }
        }

        #endregion
    }
}
