using System;
using System.Windows.Controls;
using Telerik.Windows.Rendering;

namespace Elvedex.SYRELIN.GanttControl.VisualContainers
{
    /// <summary>
    /// Shows a task's baseline bar; its style reads the planned dates of the BaselineEventInfo in
    /// DataItem.
    /// </summary>
    public class BaselineContainer : Control, IDataContainer
    {
        public BaselineContainer()
        {
            DefaultStyleKey = typeof(BaselineContainer);
        }

        public object DataItem { get; set; }
    }
}
