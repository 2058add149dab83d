/*
 * A control that shows a date line: assigning a DateLineEventInfo to DataItem copies its Date into
 * the read-only Date dependency property. The today and deadline subclasses share this behaviour.
 * They also share the same default style key, because only the base constructor sets it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Rendering;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class DateLineContainer : Control, IDataContainer
	{
		public static readonly DependencyProperty DateProperty;
		public static readonly DependencyPropertyKey DatePropertyKey;
		
		public DateLineContainer()
		{
			this.DefaultStyleKey = typeof(DateLineContainer);
		}

		public DateTime Date
		{
			get
			{
				return (DateTime)this.GetValue(DateLineContainer.DateProperty);
			}

			protected set
			{
				this.SetValue(DateLineContainer.DatePropertyKey, value);
			}
		}

		protected object _data;

		public virtual object DataItem
		{
			get
			{
				return this._data;
			}
			set
			{
				// This is a reference comparison, so reassigning the same info object does not
				// reread its Date.
				if (this._data == value)
					return;

				this._data = value;

				// Other values are still stored, but Date keeps its previous value.
				DateLineEventInfo info = _data as DateLineEventInfo;

				if (info == null)
				{
					return;
				}

				Date = info.Date;
			}
		}

		static DateLineContainer()
		{
			// Only the holder of the key can set Date, so subclasses go through the protected
			// setter.
			DateLineContainer.DatePropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("Date", typeof(DateTime), typeof(DateLineContainer), null);
			DateLineContainer.DateProperty = DateLineContainer.DatePropertyKey.DependencyProperty;
		}
	}

	public class TodayLineContainer : DateLineContainer
	{
		public TodayLineContainer()
            : base()
		{
		}
	}

	public class DeadLineContainer : DateLineContainer
	{
		public DeadLineContainer()
            : base()
		{
		}
	}
}
