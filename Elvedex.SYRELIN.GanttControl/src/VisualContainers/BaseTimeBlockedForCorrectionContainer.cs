/*
 * Exposes a bindable IsTimeBlocked flag for a timeline marker in the Telerik rendering pipeline.
 * When the Gantt view assigns DataItem, the setter stores the value. If the value implements
 * ITimeBlockedForCorrection, it is passed to the subclass's InitFlag, which chooses whether the
 * start or the end block flag is copied into IsTimeBlocked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Elvedex.SYRELIN.GanttControl.Interfaces;
using Telerik.Windows.Rendering;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public abstract class BaseTimeBlockedForCorrectionContainer : Control, IDataContainer
	{
	    public static readonly DependencyProperty IsTimeBlockedProperty =
	        DependencyProperty.Register("IsTimeBlocked", typeof(Boolean), typeof(BaseTimeBlockedForCorrectionContainer), null);

	    private Object _data;

	    protected BaseTimeBlockedForCorrectionContainer()
	    {
	        DefaultStyleKey = typeof(BaseTimeBlockedForCorrectionContainer);
	    }

	    public bool IsTimeBlocked
	    {
	        get
	        {
	            return (bool)GetValue(IsTimeBlockedProperty);
	        }
	        set
	        {
	            SetValue(IsTimeBlockedProperty, value);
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
	            // Reassigning the same object does nothing. A value that does not implement
	            // ITimeBlockedForCorrection is stored, but IsTimeBlocked keeps its previous value.
	            if (_data == value)
	            {
	                return;
	            }
	            _data = value;
	            var eventInfo = _data as ITimeBlockedForCorrection;
	            if (eventInfo == null)
	            {
	                return;
	            }
	            InitFlag(eventInfo);
	        }
	    }

	    protected abstract void InitFlag(ITimeBlockedForCorrection info);
	}
}
