/*
 * Describes time ranges the Gantt view can mark: a collection of fixed ranges, plus an event
 * through which handlers add repeating ranges for a requested view window. Raising the event
 * passes a CustomRangeInformationEventArgs holding that window. Each handler appends
 * CustomRangeInfo entries, each with a start, an end and a drawing template, to the args' shared
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class CustomRangesInfos
    {
        public event CustomRangeInformationEventHandler ProvideRepeatingCustomRanges;

        public ObservableCollection<CustomRangeInfo> DiscreetCustomRanges { get; private set; }

        /// <summary>
        /// Every subscriber receives the same args object, so all handlers append to one list. With
        /// no subscriber the list comes back empty.
        /// </summary>
        internal void RaiseProvideRepeatingCustomRanges(CustomRangeInformationEventArgs args)
        {
            if (ProvideRepeatingCustomRanges != null)
            {
                ProvideRepeatingCustomRanges(this, args);
            }
        }

        public CustomRangesInfos()
        {
            DiscreetCustomRanges = new ObservableCollection<CustomRangeInfo>();
        }
    }

    public class CustomRangeInfo
    {
        public DateTime StartTime { get; private set; }

        public DateTime EndTime { get; private set; }

        public DataTemplate DataTemplate { get; private set; }

        public object Tag { get; set; }

        public CustomRangeInfo(DateTime startTime, DateTime endTime, DataTemplate dataTemplate)
        {
            StartTime = startTime;
            EndTime = endTime;
            // The fields are assigned before the check, but the throw stops the instance from
            // being returned. Equal start and end pass as a zero-length range.
            if (endTime < startTime) throw new ArgumentException("endTime cannot be earlier than startTime in a call to CustomRangeInfo constructor.");
            DataTemplate = dataTemplate;
        }
    }

    internal class CanAllowBTUWEventArgs : EventArgs
    {
        public double NewBTUW { get; private set; }

        /// <summary>
        /// Starts false, so the width is refused unless a handler sets it to true.
        /// </summary>
        public bool Allow { get; set; }

        public CanAllowBTUWEventArgs(double btuw)
        {
            NewBTUW = btuw;
        }
    }

    public class CustomRangeInformationEventArgs : EventArgs
    {
        /// <summary>
        /// View start time we need to provide the custom ranges in
        /// </summary>
        public DateTime ViewStartTime { get; private set; }

        /// <summary>
        /// View end time we need to provide the custom ranges in
        /// </summary>
        public DateTime ViewEndTime { get; private set; }

        /// <summary>
        /// Gets the list of custom ranges in the handlers we need to fill for the Gantt View.
        /// </summary>
        public List<CustomRangeInfo> CustomRanges { get; private set; }

        public CustomRangeInformationEventArgs(DateTime viewStartTime, DateTime viewEndTime)
        {
            ViewStartTime = viewStartTime;
            ViewEndTime = viewEndTime;
            // A fresh empty list on each instance, filled by the handlers.
            CustomRanges = new List<CustomRangeInfo>();
        }
    }
}
