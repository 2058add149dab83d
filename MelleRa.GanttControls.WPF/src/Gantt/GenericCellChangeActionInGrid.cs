/*
 * Undoable change of one named property on a source object edited in the grid. Execute writes the
 * new value and undo writes the old one, both through CellChangeInfo.SetNestedPropValue with the
 * stored property name. Because it derives from IgnoreFirstAbstractAction, passing ignoreFirst
 * makes the first execute write nothing, so a value already in place is left alone until a redo.
 */
namespace MelleRa.Windows.Controls.Gantt
{
    public class GenericCellChangeActionInGrid:IgnoreFirstAbstractAction
    {
        private object source;
        
		private string propName;
        
		private object _oldValue;
        
		private object _newValue;

        public GenericCellChangeActionInGrid(object source, string propName, object oldValue, object newValue, bool ignoreFirst)
            : base (ignoreFirst)
        {
            this.source = source;
            this._newValue = newValue;
            this._oldValue = oldValue;
            this.propName = propName;
            this.Name = string.Format("Changed property \"{0}\" in grid", propName);
        }

        /// <summary>
        /// Returns the constructor's object; subclasses override it to look the target up on each
        /// call.
        /// </summary>
        protected virtual object Source { get { return source; } }

        public string PropName { get { return propName; } }

        public object OldValue { get { return _oldValue; } }

        public object NewValue { get { return _newValue; } }

        protected override void OnExecuteCore()
        {
            CellChangeInfo.SetNestedPropValue(this.Source, propName, _newValue);
        }

        protected override void UnExecuteCore()
        {
            CellChangeInfo.SetNestedPropValue(this.Source, propName, _oldValue);
        }
    }
}
