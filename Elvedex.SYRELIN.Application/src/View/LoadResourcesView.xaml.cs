/*
 * Hosts a Gantt chart, a scale control tied to it, and a popup for loading resources. When the
 * page loads it applies the default plan work-time schedule. When the chart loads it becomes the
 * scale control's chart, and scrolling closes the popup unless the mouse is over it. Dispose
 * releases the scale control, the chart and the view model, then clears the data context and
 * bindings.
 */
namespace Elvedex.SYRELIN.Application.View {
    using System;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Media.Animation;
    using Elvedex.SYRELIN.Application.ViewModel;
    using Elvedex.SYRELIN.Data;
    using Elvedex.SYRELIN.Data.Settings;
    using Elvedex.SYRELIN.Common.Extensions;
    using MelleRa.Windows.Controls.Gantt;
    using System.Windows.Controls;
    using MelleRa.Windows.Controls.Gantt.Model;
    

    /// <summary>
    /// Interaction logic for LoadResourcesView.xaml
    /// </summary>
    public partial class LoadResourcesView : ISyrelinPage, IDisposable {
        

        public LoadResourcesView() {
            this.InitializeComponent();
            
        }
        private void OnPageLoaded(object sender, RoutedEventArgs e) {
            this.fxgantt.WorkTimeSchedule = GlobalSettings.DefaultPlanShedule.Schedule;
            // Sizes the chart's first top column to fit its content.
            this.fxgantt.TopGridContainer.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
        }

        private void Fxgantt_OnLoaded(object sender, RoutedEventArgs e)
        {
            ScaleControl.Gantt = (GanttBase)sender;
            if (fxgantt?.GanttChart?.ScrollViewerElement != null)
            {
                // Removing the handler first keeps it attached only once even if the chart raises
                // Loaded again.
                this.fxgantt.GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
                this.fxgantt.GanttChart.ScrollViewerElement.ScrollChanged += FlexyGanttScrollChanged;
            }
        }

        /// <summary>
        /// при перемещении грида закрывается поп-ап (для загрузки ресурсов), 
        /// если скролл происходит не за счет необходимости попапа
        /// </summary>
        private void FlexyGanttScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (!this.fxgantt.LoadResourcePopup.IsMouseOver)
                this.fxgantt.LoadResourcePopup.IsOpen = false;
        }


        public void Dispose()
        {
            if (ScaleControl != null)
            {
                // Bindings are cleared before the chart reference and the control are dropped, so
                // they no longer act on the control.
                BindingOperations.ClearAllBindings(ScaleControl);
                ScaleControl.Gantt = null;
                ScaleControl = null;
            }

            if (this.fxgantt != null)
            {
                fxgantt?.Dispose();
                fxgantt = null;
            }

            // ViewModel is read from DataContext, so it must be disposed before DataContext is set
            // to null.
            ViewModel?.Dispose();
            DataContext = null;
            BindingOperations.ClearAllBindings(this);
        }

        private NavigationResourcesLoadViewModel ViewModel
        {
            get
            {
                // Null when there is no data context or it is of another type; GetViewModel passes
                // that null on.
                return DataContext as NavigationResourcesLoadViewModel;
            }
        }
        #region ISyrelinPage Members

        private void OnPageUnloaded(object sender, RoutedEventArgs e) {

        }

        public Navigation.NavigationTargetViewModel GetViewModel() {
            return this.ViewModel;
        }

        #endregion


    }

    
}
