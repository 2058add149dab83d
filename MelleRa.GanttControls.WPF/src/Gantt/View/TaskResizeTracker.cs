using System;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using MelleRa.Windows.Controls.Gantt.Model;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt.View
{
    /// <summary>
    /// Follows the resize of a task bar by one of its edges and proposes the new start, end and
    /// duration. The resize-info popup shows it as its data context.
    /// </summary>
    public class TaskResizeTracker : INotifyPropertyChanged
    {
        private readonly GanttTaskItemBar _bar;
        private readonly bool _resizeEnd;
        private readonly GanttControl _gantt;
        private readonly DateTime _originalStart;
        private readonly DateTime _originalEnd;

        /// <summary>
        /// resizeEnd true moves the end of the bar; false moves its start and keeps its end.
        /// </summary>
        public TaskResizeTracker(GanttTaskItemBar bar, bool resizeEnd)
        {
            _bar = bar;
            _resizeEnd = resizeEnd;
            _gantt = bar.FindAncestor<GanttControl>();

            IActivity activity = bar.ActivityView.Activity;
            _originalStart = activity.StartTime;
            _originalEnd = activity.EndTime;
            ProposedStart = _originalStart;
            ProposedEnd = _originalEnd;
            ProposedDuration = activity.Duration;
        }

        public IActivity Activity
        {
            get { return _bar.ActivityView.Activity; }
        }

        public DateTime ProposedStart { get; private set; }

        public DateTime ProposedEnd { get; private set; }

        public TimeSpan ProposedDuration { get; private set; }

        public bool IsResizingEnd
        {
            get { return _resizeEnd; }
        }

        /// <summary>
        /// Moves the tracked edge by the given horizontal distance from where the drag began. The
        /// edge never passes the other edge.
        /// </summary>
        public void ResizeTo(double horizontalChange)
        {
            GanttChart chart = _gantt.GanttChart;
            if (_resizeEnd)
            {
                DateTime end = _gantt.RoundUp(chart.ConvertXToTime(chart.ConvertTimeToX(_originalEnd) + horizontalChange));
                if (end < _originalStart)
                    end = _originalStart;
                ProposedEnd = end;
                ProposedDuration = end - _originalStart;
            }
            else
            {
                DateTime start = _gantt.RoundUp(chart.ConvertXToTime(chart.ConvertTimeToX(_originalStart) + horizontalChange));
                if (start > _originalEnd)
                    start = _originalEnd;
                ProposedStart = start;
                ProposedDuration = _originalEnd - start;
            }

            OnPropertyChanged("ProposedStart");
            OnPropertyChanged("ProposedEnd");
            OnPropertyChanged("ProposedDuration");
        }

        /// <summary>
        /// Puts the resize-info popup under the bar.
        /// </summary>
        public void AdjustPopupPosition()
        {
            Popup popup = _gantt.GanttChart.ResizeInfoPopup;
            if (popup == null)
                return;

            popup.PlacementTarget = _bar;
            popup.Placement = PlacementMode.Bottom;
            popup.HorizontalOffset = 0;
        }

        /// <summary>
        /// Lets the resize-info popup go from the bar.
        /// </summary>
        public void EndTracking()
        {
            Popup popup = _gantt.GanttChart.ResizeInfoPopup;
            if (popup != null && popup.PlacementTarget == _bar)
                popup.PlacementTarget = null;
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
