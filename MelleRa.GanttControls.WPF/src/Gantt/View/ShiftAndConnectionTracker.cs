using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Follows a drag from the connector of a task bar. A drag that stays in the bar's row shifts
    /// the task in time; one that leaves the row draws a dependency to the bar it ends on. One
    /// tracker serves every bar, since only one drag runs at a time.
    /// </summary>
    public class ShiftAndConnectionTracker : INotifyPropertyChanged
    {
        private static ShiftAndConnectionTracker _global;

        private GanttControl _gantt;
        private double _startX;
        private double _startY;
        private DateTime _originalStart;

        public static ShiftAndConnectionTracker Global
        {
            get { return _global ?? (_global = new ShiftAndConnectionTracker()); }
        }

        /// <summary>
        /// The bar being dragged, or null when no drag runs.
        /// </summary>
        public GanttTaskItemBar CurrentRenderer { get; private set; }

        public bool IsTracking
        {
            get { return CurrentRenderer != null; }
        }

        public bool IsShifting { get; private set; }

        public bool IsConnecting { get; private set; }

        public IActivity Activity
        {
            get { return CurrentRenderer != null ? CurrentRenderer.ActivityView.Activity : null; }
        }

        /// <summary>
        /// The activity under the mouse while a dependency is drawn.
        /// </summary>
        public IActivity TargetActivity { get; private set; }

        public DateTime ProposedStart { get; private set; }

        public DateTime ProposedEnd { get; private set; }

        /// <summary>
        /// x and y are the point inside the bar where the drag began.
        /// </summary>
        public void StartTracking(GanttTaskItemBar renderer, double x, double y)
        {
            CurrentRenderer = renderer;
            _gantt = renderer.FindAncestor<GanttControl>();
            _startX = x;
            _startY = y;
            IsShifting = false;
            IsConnecting = false;
            TargetActivity = null;

            IActivity activity = renderer.ActivityView.Activity;
            _originalStart = activity.StartTime;
            ProposedStart = activity.StartTime;
            ProposedEnd = activity.EndTime;
        }

        /// <summary>
        /// Takes the distance from where the drag began. The first move decides between shifting
        /// and connecting. Returns false for a shift the task's dependencies do not allow.
        /// </summary>
        public bool MouseMovedTo(double horizontalChange, double verticalChange)
        {
            if (!IsTracking)
                return false;

            if (!IsShifting && !IsConnecting)
            {
                if (Math.Abs(verticalChange) > CurrentRenderer.ActualHeight / 2)
                    IsConnecting = true;
                else if (horizontalChange != 0 && CurrentRenderer.CanShiftTask())
                    IsShifting = true;
                else
                    return false;

                OpenPopup(IsShifting ? _gantt.GanttChart.MovingInfoPopup : _gantt.GanttChart.ConnectingInfoPopup);
            }

            if (IsShifting)
                return ShiftTo(horizontalChange);

            TargetActivity = FindActivityAt(new Point(_startX + horizontalChange, _startY + verticalChange));
            OnPropertyChanged("TargetActivity");
            return true;
        }

        /// <summary>
        /// Ends the drag. Unless it was cancelled, the shift or the new dependency is recorded as
        /// an undoable action.
        /// </summary>
        public void EndTracking(bool canceled)
        {
            if (!canceled && IsShifting && ProposedStart != _originalStart)
            {
                _gantt.ActionManager.RecordAction(new SetStartTimeAction(_gantt, Activity, ProposedStart, false));
            }
            else if (!canceled && IsConnecting && TargetActivity != null && _gantt.Model.CanAddNewDependency(Activity, TargetActivity))
            {
                _gantt.ActionManager.RecordAction(new CreateNewDependencyAction(_gantt.Model, Activity, TargetActivity, false));
            }

            ClosePopup(_gantt.GanttChart.MovingInfoPopup);
            ClosePopup(_gantt.GanttChart.ConnectingInfoPopup);
            CurrentRenderer = null;
            TargetActivity = null;
            IsShifting = false;
            IsConnecting = false;
        }

        private bool ShiftTo(double horizontalChange)
        {
            GanttChart chart = _gantt.GanttChart;
            IActivity activity = Activity;
            DateTime start = _gantt.RoundUp(chart.ConvertXToTime(chart.ConvertTimeToX(_originalStart) + horizontalChange));

            foreach (IActivityDependency dependency in _gantt.Model.Dependencies)
            {
                var modelDependency = dependency as Dependency;
                if (modelDependency != null && dependency.ToActivity == activity
                    && !modelDependency.CanMoveActivityTo(activity, start, _gantt.Model.WorkTimeSchedule))
                {
                    return false;
                }
            }

            ProposedStart = start;
            ProposedEnd = activity.CalcEndTime(start);
            OnPropertyChanged("ProposedStart");
            OnPropertyChanged("ProposedEnd");
            return true;
        }

        private IActivity FindActivityAt(Point pointInRenderer)
        {
            Point point = CurrentRenderer.TranslatePoint(pointInRenderer, _gantt);
            HitTestResult hit = VisualTreeHelper.HitTest(_gantt, point);
            var visual = hit != null ? hit.VisualHit : null;
            GanttTaskItemBar bar = visual != null ? visual.FindAncestor<GanttTaskItemBar>() : null;
            if (bar == null || bar == CurrentRenderer || bar.ActivityView == null)
                return null;

            return bar.ActivityView.Activity;
        }

        private void OpenPopup(Popup popup)
        {
            if (popup == null)
                return;

            popup.DataContext = this;
            popup.PlacementTarget = CurrentRenderer;
            popup.Placement = PlacementMode.Bottom;
            popup.IsOpen = true;
        }

        private static void ClosePopup(Popup popup)
        {
            if (popup != null)
                popup.IsOpen = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
