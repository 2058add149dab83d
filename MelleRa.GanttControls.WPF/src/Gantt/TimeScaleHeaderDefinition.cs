/*
 * Defines one row of the Gantt time-scale header and the helpers around it. A header keeps its
 * unit type, text format, height and template as dependency properties. It also offers events
 * through which handlers supply interval boundaries and cell text for a view window. Headers
 * compare equal by settings and by subscribed handlers, and they are ordered by type value, with
 * Custom headers mapped through their CustomTimeScaleTypeHint. Each header owns a small cache of
 * computed time units keyed by range text; the other classes are the argument types for these
 * events and for zooming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using MelleRa.Windows.Controls.Gantt.Resources;
using MelleRa.Windows.Controls.Gantt.View;
using MelleRa.GanttControls.HierarchicalModel;

namespace MelleRa.Windows.Controls.Gantt
{
    public class TimeScaleHeaderDefinition : DependencyObject
    {
        /// <summary>
        /// A header with no Type set reports Days, which also decides its fallback Name.
        /// </summary>
        public static readonly DependencyProperty TypeProperty =
          DependencyProperty.Register("Type", typeof(TimeScaleType), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(TimeScaleType.Days));

        public static readonly DependencyProperty BaseTimeUnitWidthProperty =
            DependencyProperty.Register("BaseTimeUnitWidth", typeof(double), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(25.0));

         /// <summary>
         /// Defaults to Hours; only code in this assembly can assign it through the property.
         /// </summary>
         public static readonly DependencyProperty BaseTimeScaleTypeProperty =
           DependencyProperty.Register("BaseTimeScaleType", typeof(TimeScaleType), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(TimeScaleType.Hours));

        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(string.Empty));

        /// <summary>
        /// NaN marks an unset height; operator == treats two NaN heights as equal.
        /// </summary>
        public static readonly DependencyProperty HeaderHeightProperty =
          DependencyProperty.Register("HeaderHeight", typeof(double), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(Double.NaN));

        public static readonly DependencyProperty TimeUnitTemplateProperty =
          DependencyProperty.Register("TimeUnitTemplate", typeof(System.Windows.DataTemplate), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(null));

        /// <summary>
        /// The DateTime.UtcNow default is read once, when the property is registered. Every
        /// instance without its own value therefore shares that one moment, not the current time.
        /// </summary>
        internal static readonly DependencyProperty StartTimeProperty =
          DependencyProperty.Register("StartTime", typeof(DateTime), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(DateTime.UtcNow));

        internal static readonly DependencyProperty EndTimeProperty =
          DependencyProperty.Register("EndTime", typeof(DateTime), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(DateTime.UtcNow));

        internal static readonly DependencyProperty WorkTimeScheduleProperty =
          DependencyProperty.Register("WorkTimeSchedule", typeof(WorkTimeSchedule), typeof(TimeScaleHeaderDefinition), new PropertyMetadata(null));

        private string _name;

        /// <summary>
        /// Event triggered to provide a list of time units (custom defined or predefined TimeScaleType ranges). Determines the time unit ranges of the header - (possibly) larger units on the top and smaller units on the bottom.
        /// </summary>
        public event ProvideCustomTimeIntervalsEventHandler ProvideCustomTimeIntervals;

        /// <summary>
        /// All subscribers receive one args object and append to the same TimeIntervals list; with
        /// no subscriber the list stays empty.
        /// </summary>
        internal void OnProvideTimeUnits(ProvideCustomTimeIntervalsEventArgs args)
        {
            if (ProvideCustomTimeIntervals != null) ProvideCustomTimeIntervals(this, args);
        }


        public string Name
        {
            // A null or empty name falls back to the localized name of the current Type. While no
            // explicit name is set, changing Type also changes Name.
            get { return string.IsNullOrEmpty(_name) ? GetLocalizedName() : _name; }
            set { _name = value; }
        }

        private string GetLocalizedName()
        {
            switch (this.Type)
            {
                case TimeScaleType.Days: return LocalizedStrings.GetLocalizedString("DaysString");
                case TimeScaleType.Minutes: return LocalizedStrings.GetLocalizedString("MinutesString");
                case TimeScaleType.Hours: return LocalizedStrings.GetLocalizedString("HoursString");
                case TimeScaleType.Weeks: return LocalizedStrings.GetLocalizedString("WeeksString");
                case TimeScaleType.Months: return LocalizedStrings.GetLocalizedString("MonthsString");
                case TimeScaleType.Years: return LocalizedStrings.GetLocalizedString("YearsString");
                // Custom, and any type not listed, returns the fixed text "Custom", which is not
                // looked up through LocalizedStrings.
                default: return "Custom";
            }
        }

        /// <summary>
        /// Event to provide optional custom headers text.
        /// </summary>
        public event ProvideCustomHeaderTextEventHandler ProvideCustomHeaderText;

        internal void OnProvideCustomHeaderText(ProvideCustomHeaderTextEventArgs args)
        {
            // Handlers write into the args' Text and TooltipText; with no subscriber both stay
            // null.
            if (ProvideCustomHeaderText != null) ProvideCustomHeaderText(this, args);
        }

        /// <summary>
        /// Return true if any handlers were registered for ProvideCustomHeaderText event.
        /// </summary>
        internal bool IsProvideCustomHeaderTextHandlerSet
        {
            get { return (this.ProvideCustomHeaderText != null); }
        }

        /// <summary>
        /// Required when Type is Custom: the &gt; and &lt; operators read its EquivalentType and
        /// EquivalentUnits and throw if it is null.
        /// </summary>
        public CustomTimeScaleTypeHint CustomTimeScaleTypeHint { get; set; }

        public TimeScaleType Type
        {
            get { return (TimeScaleType)GetValue(TypeProperty); }
            set { SetValue(TypeProperty, value); }
        }

        /// <summary>
        /// Each header owns its own cache; Clone builds a new header, so the copy starts with an
        /// empty cache.
        /// </summary>
        internal TimeUnitsCache _timeUnitsCache = new TimeUnitsCache();

        internal TimeUnitsCache TimeUnitsCache
        {
            get { return _timeUnitsCache; }
        }

        [XmlIgnore]
        public double BaseTimeUnitWidth
        {
            get { return (double)GetValue(BaseTimeUnitWidthProperty); }
            private set { SetValue(BaseTimeUnitWidthProperty, value); }
        }

        [XmlIgnore, System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public TimeScaleType BaseTimeScaleType
        {
            get { return (TimeScaleType)GetValue(BaseTimeScaleTypeProperty); }
            internal set { SetValue(BaseTimeScaleTypeProperty, value); }
        }

        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set { SetValue(TextFormatProperty, value); }
        }

        public double HeaderHeight
        {
            get { return (double)GetValue(HeaderHeightProperty); }
            set { SetValue(HeaderHeightProperty, value); }
        }

        [XmlIgnore]
        public DataTemplate TimeUnitTemplate
        {
            get { return (DataTemplate)GetValue(TimeUnitTemplateProperty); }
            set { SetValue(TimeUnitTemplateProperty, value); }
        }

        public TimeScaleHeaderDefinition()
        {
        }

        public override string ToString()
        {
            // Lists only Type, BaseTimeScaleType and TextFormat, so headers that differ in height,
            // template or hint can print the same text.
            return string.Format("Type={0}, BaseTimeScaleType={1}, TextFormat={2}", Type, BaseTimeScaleType, TextFormat);
        }

        /// <summary>
        /// Copies only the hint, height, format, type and template, plus the handler subscriptions.
        /// The hint object is shared by reference. BaseTimeUnitWidth, BaseTimeScaleType, the time
        /// properties and an explicit Name keep their defaults in the copy. The copy still compares
        /// equal to the source under operator ==.
        /// </summary>
        public TimeScaleHeaderDefinition Clone()
        {
            TimeScaleHeaderDefinition result = new TimeScaleHeaderDefinition();
            result.CustomTimeScaleTypeHint = this.CustomTimeScaleTypeHint;
            result.HeaderHeight = this.HeaderHeight;
            result.TextFormat = this.TextFormat;
            result.Type = this.Type;
            result.TimeUnitTemplate = this.TimeUnitTemplate;

            if (this.ProvideCustomHeaderText != null)
            {
                // Each delegate is re-added one at a time, so the copy has the same handlers in
                // the same order; operator == compares them position by position.
                foreach (ProvideCustomHeaderTextEventHandler d in this.ProvideCustomHeaderText.GetInvocationList())
                {
                    result.ProvideCustomHeaderText += d;
                }
            }
            // The same re-subscription is repeated for the interval event.
            if (this.ProvideCustomTimeIntervals != null)
            {
                foreach (ProvideCustomTimeIntervalsEventHandler d in this.ProvideCustomTimeIntervals.GetInvocationList())
                {
                    result.ProvideCustomTimeIntervals += d;
                }
            }

            return result;
        }


        public static bool operator ==(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            if ((object)left == null && (object)right == null) return true;
            if ((object)left == null || (object)right == null) return false;

            if (left.CustomTimeScaleTypeHint != right.CustomTimeScaleTypeHint) return false;
            // double.CompareTo treats NaN as equal to NaN, so two unset heights skip the check. If
            // only one height is NaN, the != below is true and the headers differ. Example: NaN vs
            // NaN passes, NaN vs 20 fails, and 20 vs 20 passes.
            if (left.HeaderHeight.CompareTo(double.NaN) != 0 || right.HeaderHeight.CompareTo(double.NaN) != 0)
            {
                if (left.HeaderHeight != right.HeaderHeight) return false;
            }
            if (left.TextFormat != right.TextFormat) return false;
            if (left.Type != right.Type) return false;
            // Templates are compared by reference.
            if (left.TimeUnitTemplate != right.TimeUnitTemplate) return false;

            // A header with handlers never equals one without handlers.
            if (left.ProvideCustomHeaderText == null && right.ProvideCustomHeaderText != null) return false;
            if (left.ProvideCustomHeaderText != null && right.ProvideCustomHeaderText == null) return false;

            if (left.ProvideCustomHeaderText != null && right.ProvideCustomHeaderText != null)
            {
                Delegate[] d1 = left.ProvideCustomHeaderText.GetInvocationList();
                Delegate[] d2 = right.ProvideCustomHeaderText.GetInvocationList();
                if (d1.Length != d2.Length) return false;
                for (int i = 0; i < d1.Length; i++)
                {
                    // Delegate equality checks both target and method, so the same method bound to
                    // two different objects counts as different.
                    if (d1[i] != d2[i]) return false;
                }
            }

            if (left.ProvideCustomTimeIntervals == null && right.ProvideCustomTimeIntervals != null) return false;
            if (left.ProvideCustomTimeIntervals != null && right.ProvideCustomTimeIntervals == null) return false;

            if (left.ProvideCustomTimeIntervals != null && right.ProvideCustomTimeIntervals != null)
            {
                Delegate[] d1 = left.ProvideCustomTimeIntervals.GetInvocationList();
                Delegate[] d2 = right.ProvideCustomTimeIntervals.GetInvocationList();
                if (d1.Length != d2.Length) return false;
                for (int i = 0; i < d1.Length; i++)
                {
                    if (d1[i] != d2[i]) return false;
                }
            }

            return true;
        }

        public static bool operator !=(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Compares the underlying enum values after replacing Custom with the hint's
        /// EquivalentType. It throws if a Custom header has no hint.
        /// </summary>
        public static bool operator >(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            TimeScaleType a = left.Type;
            TimeScaleType b = right.Type;

            if (a == TimeScaleType.Custom)
            {
                if (left.CustomTimeScaleTypeHint == null) throw new Exception("Encountered a Custom TimeScaleType header with CustomTimeScaleTypeHint not set in TimeScaleHeaderDefinition's > operator.");
                a = left.CustomTimeScaleTypeHint.EquivalentType;
            }

            if (b == TimeScaleType.Custom)
            {
                if (right.CustomTimeScaleTypeHint == null) throw new Exception("Encountered a Custom TimeScaleType header with CustomTimeScaleTypeHint not set in TimeScaleHeaderDefinition's > operator.");
                b = right.CustomTimeScaleTypeHint.EquivalentType;
            }

            if (a > b) return true;
            else if (a == b)
            {
                // The tie is broken only when a Custom header is involved, and a predefined header
                // counts as one unit. Example: Custom hint (3, Days) against Days gives 3 > 1, so
                // the custom header is greater. Days against Days returns false.
                if (left.Type == TimeScaleType.Custom || right.Type == TimeScaleType.Custom)
                {
                    int leftUnits = left.Type == TimeScaleType.Custom ? left.CustomTimeScaleTypeHint.EquivalentUnits : 1;
                    int rightUnits = right.Type == TimeScaleType.Custom ? right.CustomTimeScaleTypeHint.EquivalentUnits : 1;

                    if (leftUnits > rightUnits) return true;
                    else return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Defined as the negation of &gt;, so equal headers count as less; InsertInOrder relies on
        /// this. It throws in the same cases as &gt;.
        /// </summary>
        public static bool operator <(TimeScaleHeaderDefinition left, TimeScaleHeaderDefinition right)
        {
            return !(left > right);
        }
    }

    /// <summary>
    /// Keeps computed TimeUnits for a few view ranges, keyed by the range's formatted text.
    /// </summary>
    internal class TimeUnitsCache
    {
        private Dictionary<string, TimeUnits> _timeUnitsByRange;

        public TimeUnitsCache()
        {
            _timeUnitsByRange = new Dictionary<string, TimeUnits>();
        }

        /// <summary>
        /// Returns null on a miss; callers must compute the units and store them with
        /// SetTimeUnitsCacheForRange.
        /// </summary>
        public TimeUnits GetTimeUnitsCacheForRange(DateTime start, DateTime end)
        {
            string rangeString = GetRangeString(start, end);
            if (_timeUnitsByRange.ContainsKey(rangeString)) return _timeUnitsByRange[rangeString];
            else return null;

        }

        public void SetTimeUnitsCacheForRange(DateTime start, DateTime end, TimeUnits timeUnits)
        {
            string rangeString = GetRangeString(start, end);
            // With five or more entries, one entry is dropped before the new one is added, so the
            // dictionary holds at most five. The dropped key is the first in enumeration order. A
            // drop happens even when the new key is already present.
            if (_timeUnitsByRange.Keys.Count > 4)
            {
                string firstKey = _timeUnitsByRange.Keys.First();
                _timeUnitsByRange.Remove(_timeUnitsByRange.Keys.First());
            }
            _timeUnitsByRange[rangeString] = timeUnits;
        }

        public void ClearTimeUnitsCacheForRange(DateTime start, DateTime end)
        {
            string rangeString = GetRangeString(start, end);
            // Removing a key that is not present does nothing.
            _timeUnitsByRange.Remove(rangeString);
        }

        private string GetRangeString(DateTime start, DateTime end)
        {
            // Keys come from DateTime.ToString in the current culture, which shows no fractions of
            // a second. Ranges that differ only below one second therefore share an entry.
            return start.ToString() + "-" + end.ToString();
        }
    }

    /// <summary>
    /// Event arguments used for ProvideCustomTimeIntervals event.
    /// </summary>
    public class ProvideCustomTimeIntervalsEventArgs : EventArgs
    {
        /// <summary>
        /// View start time we need to provide the intervals within
        /// </summary>
        public DateTime ViewStartTime { get; private set; }

        /// <summary>
        /// View end time we need to provide the intervals within
        /// </summary>
        public DateTime ViewEndTime { get; private set; }

        /// <summary>
        /// Gets the list of DateTime values in the handlers we need to fill for the Gantt View.
        /// </summary>
        public IList<DateTime> TimeIntervals { get; private set; }

        public ProvideCustomTimeIntervalsEventArgs(DateTime startTime, DateTime endTime)
        {
            ViewStartTime = startTime;
            ViewEndTime = endTime;
            // Starts empty; handlers add the boundary times.
            TimeIntervals = new List<DateTime>();
        }
    }

    public class ZoomedEventArgs : EventArgs
    {
        public bool ZoomedIn { get; private set; }

        public ZoomedEventArgs(bool zoomedIn)
        {
            ZoomedIn = zoomedIn;
        }
    }

    public class BeforeZoomEventArgs : System.ComponentModel.CancelEventArgs
    {
        public double NewBaseTimeUnitWidth { get; private set; }

        /// <summary>
        /// Handlers may set the inherited Cancel flag to object to this width.
        /// </summary>
        public BeforeZoomEventArgs(double newBaseTimeUnitWidth)
        {
            NewBaseTimeUnitWidth = newBaseTimeUnitWidth;
        }
    }

    public class ProvideCustomHeaderTextEventArgs : EventArgs
    {
        /// <summary>
        /// A time moment to which a Header Unit starts. Note that the header unit can be larger than what the DateTime is for (e.g. 30 Days).
        /// </summary>
        public DateTime DateTime { get; private set; }

        /// <summary>
        /// A text to display in the header cell.
        /// </summary>
        public string Text { get; set; }


        /// <summary>
        /// A tooltip text to display when mouse hovers over a header cell.
        /// </summary>
        public string TooltipText { get; set; }

        public ProvideCustomHeaderTextEventArgs(DateTime time)
        {
            DateTime = time;
            // Both start null, so a handler that sets nothing leaves them null.
            Text = null;
            TooltipText = null;
        }
    }
}
