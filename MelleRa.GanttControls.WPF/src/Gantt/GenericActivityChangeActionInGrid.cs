/*
 * Two grid property-change actions that look up their target on every call instead of holding it.
 * One resolves the activity from the model by ID; the other resolves that activity's view through
 * the control. The base class receives null as its source and reads these overridden Source
 * getters instead. As a result, each execute or undo acts on whatever the model currently holds
 * for that ID.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	using Gantt.Model;
	using Gantt.View;

	public class GenericActivityChangeActionInGrid : GenericCellChangeActionInGrid
    {
        private IGanttModel _model;
        private int actId;

        public GenericActivityChangeActionInGrid(IGanttModel model, int actID, string propName, object oldValue, object newValue, bool ignoreFirst)
            : base(null, propName, oldValue, newValue, ignoreFirst)
        {
            _model = model;
            actId = actID;
        }

        protected override object Source
        {
            get
            {
                return _model[actId];
            }
        }
    }

	public class GenericActivityViewChangeActionInGrid : GenericCellChangeActionInGrid
	{
		private IGanttModel _model;
        private GanttControl _gc;
        private int actId;

        public GenericActivityViewChangeActionInGrid(GanttControl gc, IGanttModel model, int actID, string propName, object oldValue, object newValue, bool ignoreFirst)
			: base(null, propName, oldValue, newValue, ignoreFirst)
		{
			_model = model;
            actId = actID;
            _gc = gc;
        }

        /// <summary>
        /// The activity is fetched first and then used as the key into the control's ActivityViews.
        /// </summary>
        protected override object Source
        {
            get
            {
                var act = _model[actId];
                return _gc.ActivityViews[act];
            }
        }
    }
}
