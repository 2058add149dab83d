namespace MelleRa.Windows.Controls.Gantt.View
{
    using MelleRa.Windows.Controls.Gantt.Utils;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Background control.
    /// </summary>
    public class GanttCustomRangeBackground : ContentControl, ICanClearBindings
    {
        #region Member Variables

        private GanttChartCustomRangeBackground _parent;

        #endregion Member Variables

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GanttCustomRangeBackground" /> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        public GanttCustomRangeBackground(GanttChartCustomRangeBackground parent)
        {
            // These bindings have no Source, so they resolve against the DataContext, which the
            // items control sets to the CustomRangeTimeUnit item.
            _parent = parent;
            Binding b = new Binding("Width");
            SetBinding(WidthProperty, b);

            b = new Binding("CanvasLeft");
            SetBinding(Canvas.LeftProperty, b);
            // Height follows the parent's ActualHeight. The handler is removed on Unloaded and in
            // ClearBindings, and removing it twice is harmless.
            parent.SizeChanged += parent_SizeChanged;
            this.Unloaded += GanttCustomRangeBackground_Unloaded;
            this.Loaded += GanttCustomRangeBackground_Loaded;
        }

        #endregion Constructor

        private void GanttCustomRangeBackground_Loaded(object sender, RoutedEventArgs e)
        {
            _parent.SizeChanged -= parent_SizeChanged;
            _parent.SizeChanged += parent_SizeChanged;
            UpdateHeight();
        }

        private void GanttCustomRangeBackground_Unloaded(object sender, RoutedEventArgs e)
        {
            _parent.SizeChanged -= parent_SizeChanged;
        }

        private void parent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateHeight();
        }

        private void UpdateHeight()
        {
            Height = _parent.ActualHeight;
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Stretches the presenter so the template content fills the whole overlay height.
            this.GetChild<ContentPresenter>(false).VerticalAlignment = VerticalAlignment.Stretch;

            // DataContext is cast to CustomRangeTimeUnit here, and the template comes from its
            // CustomRangeInfo.
            ContentTemplate = ((CustomRangeTimeUnit)DataContext).ContentTemplate;
            // Sets the height now, because SizeChanged fires only when the parent next resizes.
            UpdateHeight();
        }

        /// <summary>
        /// Clears the bindings.
        /// </summary>
        public void ClearBindings()
        {
            this.ClearValue(Canvas.LeftProperty);
            this.ClearValue(WidthProperty);
            _parent.SizeChanged -= parent_SizeChanged;
        }
    }
}
