/*
 * Draws the real-duration bar of a task. Assigning a TaskProgressEventInfo to DataItem copies its
 * RealStart and RealEnd into dependency properties that the style can bind to. Any other value is
 * stored without updating those dates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.GanttControl.Models;
using Telerik.Windows.Rendering;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    public class  TaskProgressContainer : Control, IDataContainer
    {
        public static readonly DependencyProperty RealStartDateProperty =
            DependencyProperty.Register("RealStartDate", typeof(DateTime), typeof(TaskProgressContainer), null);
        public static readonly DependencyProperty RealEndDateProperty =
            DependencyProperty.Register("RealEndDate", typeof(DateTime), typeof(TaskProgressContainer), null);

        private Object _data;

        public TaskProgressContainer()
        {
            DefaultStyleKey = typeof(TaskProgressContainer);
        }

        public DateTime RealStartDate
        {
            get
            {
                return (DateTime)GetValue(RealStartDateProperty);
            }
            set
            {
                SetValue(RealStartDateProperty, value);
            }
        }

        public DateTime RealEndDate
        {
            get
            {
                return (DateTime)GetValue(RealEndDateProperty);
            }
            set
            {
                SetValue(RealEndDateProperty, value);
            }
        }


        public object DataItem
        {
            get
            {
                return _data;
            }
            set
            {
                // The dates are read only when a different object arrives. A change to the task
                // behind the same info object is not picked up here.
                if (_data == value)
                {
                    return;
                }
                _data = value;
                TaskProgressEventInfo eventInfo = _data as TaskProgressEventInfo;
                if (eventInfo == null)
                {
                    return;
                }
                RealStartDate = eventInfo.RealStart;
                RealEndDate = eventInfo.RealEnd;
            }
        }
    }
}
