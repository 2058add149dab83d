/*
 * A date-line control that also shows a percentage label: assigning a TextPercentLineEventInfo to
 * DataItem copies its Text into the read-only Info property and its Date into Date. Any other
 * value is stored without updating either.
 */
using System.Windows;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class PercentTextBlockContainer : DateLineContainer
	{
		public static readonly DependencyProperty InfoProperty;
		
		public static readonly DependencyPropertyKey InfoPropertyKey;

		/// <summary>
		/// Keeps the base default style key, since only the base constructor sets it.
		/// </summary>
		public PercentTextBlockContainer()
            : base()
		{
		}

		public string Info
		{
			get
			{
				return (string)this.GetValue(PercentTextBlockContainer.InfoProperty);
			}

			protected set
			{
				this.SetValue(PercentTextBlockContainer.InfoPropertyKey, value);
			}
		}

		public override object DataItem
		{
			get
			{
				return this._data;
			}
			set
			{
				// The same reference is ignored, so reassigning an unchanged info object rereads
				// nothing.
				if (this._data == value)
					return;

				this._data = value;

				TextPercentLineEventInfo info = _data as TextPercentLineEventInfo;

				if (info == null)
				{
					return;
				}

				Info = info.Text;
				Date = info.Date;
			}
		}

		static PercentTextBlockContainer()
		{
			PercentTextBlockContainer.InfoPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("Info", typeof(string), typeof(PercentTextBlockContainer), null);
			PercentTextBlockContainer.InfoProperty = PercentTextBlockContainer.InfoPropertyKey.DependencyProperty;
		}
	}
}
