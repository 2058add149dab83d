/*
 * A date-line control for the resource label at a task's end: assigning a RecouceLineEventInfo to
 * DataItem copies its Text into the read-only Info property and its Date into Date. Any other
 * value is stored without updating either.
 */
using System.Windows;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
	public class ResourceTextBlockContainer : DateLineContainer
	{
		public static readonly DependencyProperty InfoProperty;
		
		public static readonly DependencyPropertyKey InfoPropertyKey;

		public ResourceTextBlockContainer()
            : base()
		{
		}

		public string Info
		{
			get
			{
				return (string)this.GetValue(ResourceTextBlockContainer.InfoProperty);
			}

			protected set
			{
				this.SetValue(ResourceTextBlockContainer.InfoPropertyKey, value);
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

				RecouceLineEventInfo info = _data as RecouceLineEventInfo;

				if (info == null)
				{
					return;
				}

				Info = info.Text;
				Date = info.Date;
			}
		}

		static ResourceTextBlockContainer()
		{
			// Registered under the name "Info" like the other containers, which is allowed because
			// the owner type differs.
			ResourceTextBlockContainer.InfoPropertyKey = System.Windows.DependencyProperty.RegisterReadOnly("Info", typeof(string), typeof(ResourceTextBlockContainer), null);
			ResourceTextBlockContainer.InfoProperty = ResourceTextBlockContainer.InfoPropertyKey.DependencyProperty;
		}
	}
}
