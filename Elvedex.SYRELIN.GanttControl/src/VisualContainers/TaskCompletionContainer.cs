/*
 * Renders one task-completion segment. When DataItem receives a TaskCompletionEventInfo, the
 * setter copies its Progress, Start and End into dependency properties. It then builds ColorBrush
 * from the virtual Color, which chooses a color from the progress value.
 * RightTaskCompletionContainer overrides only that choice. ColorBrush is read-only to outside
 * callers and is set only in the DataItem setter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Rendering;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class TaskCompletionContainer : Control, IDataContainer
	{

		public static readonly DependencyProperty StartDateProperty =
			DependencyProperty.Register("StartDate", typeof(DateTime), typeof(TaskCompletionContainer), null);
		public static readonly DependencyProperty EndDateProperty =
			DependencyProperty.Register("EndDate", typeof(DateTime), typeof(TaskCompletionContainer), null);
		public static readonly DependencyProperty ProgressProperty =
			DependencyProperty.Register("Progress", typeof(double), typeof(TaskCompletionContainer), null);

		/// <summary>
		/// Registered read-only, so only this class and its subclasses can assign the brush,
		/// through the protected setter.
		/// </summary>
		public static readonly DependencyPropertyKey ColorBrushPropertyKey =
			DependencyProperty.RegisterReadOnly("ColorBrush", typeof(SolidColorBrush), typeof(TaskCompletionContainer), null);
		public static readonly DependencyProperty ColorBrushProperty =
			ColorBrushPropertyKey.DependencyProperty;

		private Object _data;
		protected readonly Color DefaultOutOfDateTaskColor = Color.FromRgb(255, 68, 75);
        protected readonly Color DefaultCompleteTaskColor = Color.FromRgb(89,100,255);
        protected readonly Color DefaultPlannedTaskColor = Color.FromRgb(38, 151, 85);

		public TaskCompletionContainer()
		{
			DefaultStyleKey = typeof(TaskCompletionContainer);
		}

		public double Progress
		{
			get
			{
				return (double)GetValue(ProgressProperty);
			}
			set
			{
				SetValue(ProgressProperty, value);
			}
		}

		public DateTime StartDate
		{
			get
			{
				return (DateTime)GetValue(StartDateProperty);
			}
			set
			{
				SetValue(StartDateProperty, value);
			}
		}

		public DateTime EndDate
		{
			get
			{
				return (DateTime)GetValue(EndDateProperty);
			}
			set
			{
				SetValue(EndDateProperty, value);
			}
		}

		public virtual Color Color
		{
			get
			{
              // Example: progress 0 or less gives the out-of-date color, 100 or more gives the
              // complete color, and 45 gives the planned color.
              if (Progress <= 0)
                  return DefaultOutOfDateTaskColor;
              if (Progress >= 100)
                  return DefaultCompleteTaskColor;
              return DefaultPlannedTaskColor;
            }
		}

		public SolidColorBrush ColorBrush
		{
			get
			{
				return (SolidColorBrush)GetValue(ColorBrushProperty);
			}
			protected set
			{
				SetValue(ColorBrushPropertyKey, value);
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
				// Reassigning the same object returns early. A value that is not a
				// TaskCompletionEventInfo is stored, but the previous progress, dates and brush
				// stay in place.
				if (_data == value)
				{
					return;
				}
				_data = value;
				TaskCompletionEventInfo dataItem = _data as TaskCompletionEventInfo;
				if (dataItem == null)
				{
					return;
				}
				this.Progress = dataItem.Progress;
				this.StartDate = dataItem.Start;
				this.EndDate = dataItem.End;
				// This must run after Progress is set, because Color reads Progress. A new brush
				// is created for every new data item.
				ColorBrush = new SolidColorBrush(this.Color);
			}
		}
	}
}
