/*
 * A DataGrid template column that keeps some rows out of edit mode. When editing starts on a
 * summary row whose times the control calculates, or on a read-only row while ReferReadOnlyBinding
 * is on, it returns the normal display element instead of the editing one.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttTableTemplateColumn : DataGridTemplateColumn
    {
        public GanttTableTemplateColumn()
        {
            ReferReadOnlyBinding = true;
        }

        private GanttControl GC { get; set; }

        /// <summary>
        /// Set it true if the column is generated as read-only, to have both read-only and editable 
        /// appearances for that kind of task. 
        /// </summary>
        public bool ReferReadOnlyBinding { get; set; }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (dataItem != null)
            {
                // The owning GanttControl is found by walking up from the first cell that enters
                // editing, and it is kept for later cells.
                if (GC == null) { GC = cell.FindAncestor<GanttControl>(); }

                var view = dataItem as MelleRa.Windows.Controls.Gantt.View.GanttActivityView;
                if ((view.IsParent && GC.AutoCalculateSummaryTaskTimes)
                    || (ReferReadOnlyBinding && view.IsReadOnly))
                {
                    // Before the display element is returned, any ExpanderCue inside it gets
                    // RefreshBinding set.
                    FrameworkElement ele = GenerateElement(cell, dataItem);
                    var cue = ele.GetChild<ExpanderCue>(true);
                    if (cue != null)
                    {
                        cue.RefreshBinding = true;
                    }
                    return ele;
                }
            }
            return base.GenerateEditingElement(cell, dataItem);
        }
    }

    [Obsolete("This type is renamed to GanttTableTemplateColumn and is obsolete. Please use GanttTableTemplateColumn instead.")]
    public class GanttSummaryRowReadOnlyTemplateColumn : GanttTableTemplateColumn
    {
        public GanttSummaryRowReadOnlyTemplateColumn()
        {
        }
    }
}
