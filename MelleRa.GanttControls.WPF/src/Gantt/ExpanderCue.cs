using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MelleRa.Windows.Controls.Gantt.Utils;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// The expand/collapse mark of a tree row. A click inside a Gantt table is first offered to the
    /// table; the mark toggles itself only when the table leaves the click to it.
    /// </summary>
    public class ExpanderCue : Control
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ExpanderCue),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static ExpanderCue()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExpanderCue), new FrameworkPropertyMetadata(typeof(ExpanderCue)));
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        /// <summary>
        /// A read-only cue shows the state but ignores clicks.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Setting it to true reads IsExpanded again from its binding source.
        /// </summary>
        public bool RefreshBinding
        {
            get { return false; }
            set
            {
                if (value)
                {
                    var expression = GetBindingExpression(IsExpandedProperty);
                    if (expression != null)
                        expression.UpdateTarget();
                }
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsReadOnly)
                return;

            e.Handled = true;
            var row = this.FindAncestor<DataGridRow>();
            var table = this.FindAncestor<GanttTableBase>();
            if (row != null && table != null && table.ProcessExpanderCueClick(IsExpanded, row))
                return;

            IsExpanded = !IsExpanded;
        }
    }
}
