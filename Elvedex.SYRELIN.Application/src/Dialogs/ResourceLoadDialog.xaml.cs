/*
 * Shows a resource-load Gantt chart with a hover popup that gives load details for the row under
 * the mouse. Entering a row grid retargets the shared popup to that grid and binds its tooltip to
 * the row data. It then starts a one-shot 300 ms timer. The timer opens the popup only if the
 * mouse is still over the target, so brief passes across rows show nothing. Scrolling the chart
 * and leaving the row close the popup. The chart's Loaded handler connects the scale control and
 * the scroll subscription.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MelleRa.Windows.Controls.FlexyGantt;
using Elvedex.SYRELIN.Application.Controls;
using Elvedex.SYRELIN.Controls;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Data;
using Elvedex.SYRELIN.Data.Models;

namespace Elvedex.SYRELIN.Application.Dialogs
{
    /// <summary>
    /// Interaction logic for ResourceLoadDialog.xaml
    /// </summary>
    public partial class ResourceLoadDialog
    {
        /// <summary>
        /// Initial Gantt scale, applied to the scale control once the chart has loaded.
        /// </summary>
        private readonly byte _ganttScale;
        private Popup _loadResourcePopup;
        private DispatcherTimer _popupTimer;

        public ResourceLoadDialog(byte ganttScale)
        {
            InitializeComponent();

            _ganttScale = ganttScale;

            _loadResourcePopup = new Popup()
            {
                IsOpen = false,
                Placement = PlacementMode.Bottom,
                VerticalOffset = 5,
                Child = new ResourceLoadToolTip()
                {
                    ShowResource = true,
                    Background = Brushes.White
                },
                PopupAnimation = PopupAnimation.Fade,
                AllowsTransparency = true,

            };


            // Moving the pointer into or out of the popup closes it.
            _loadResourcePopup.MouseLeave += (sender, args) => { _loadResourcePopup.IsOpen = false; };
            _loadResourcePopup.MouseEnter += (sender, args) => { _loadResourcePopup.IsOpen = false; };

            _popupTimer = new DispatcherTimer(DispatcherPriority.Normal)
            {
                Interval = TimeSpan.FromMilliseconds(300),
            };

            // Fires once per hover: it opens the popup only while the grid it targets is still
            // under the mouse, then stops itself.
            _popupTimer.Tick += (o, args) =>
            {
                if (_loadResourcePopup.PlacementTarget.IsMouseOver)
                {
                    _loadResourcePopup.IsOpen = true;
                }
                _popupTimer.Stop();
            };

            // Runs after InitializeComponent, because fxgantt is created by the XAML load.
            Helpers.Helper.InitCustomTimeScaleHeaders(fxgantt, false);
        }

        private void Fxgantt_OnLoaded(object sender, RoutedEventArgs e)
        {
            ScaleControl.Gantt = (sender as FlexyGantt);
            ScaleControl.ScaleValue = _ganttScale;

            if (fxgantt?.GanttChart?.ScrollViewerElement != null)
            {
                // Removing the handler before adding it keeps it attached once even if Loaded
                // fires again, for example when the chart re-enters the visual tree.
                fxgantt.GanttChart.ScrollViewerElement.ScrollChanged -= FlexyGanttScrollChanged;
                fxgantt.GanttChart.ScrollViewerElement.ScrollChanged += FlexyGanttScrollChanged;
            }
        }

        private void FlexyGanttScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Closes the popup on any scroll, since its placement relative to the row would no
            // longer match.
            _loadResourcePopup.IsOpen = false;
        }

        private void FlexyRootGrid_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (!(sender is Grid grid)) return;
            // Re-entering the grid that already shows the open popup leaves it as it is.
            if (object.Equals(_loadResourcePopup.PlacementTarget, grid) && _loadResourcePopup.IsOpen) return;

            _loadResourcePopup.IsOpen = false;
            _loadResourcePopup.PlacementTarget = grid;
            _loadResourcePopup.DataContext = grid.DataContext;

            if (!(_loadResourcePopup.Child is ResourceLoadToolTip toolTip)) return;

            // An empty path binds WorkDay to the row's data object itself rather than to one of
            // its properties.
            Binding workDayBinding = new Binding
            {
                Source = grid.DataContext,
                Path = new PropertyPath(string.Empty),
                Mode = BindingMode.OneWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            };

            BindingOperations.SetBinding(toolTip, ResourceLoadToolTip.WorkDayProperty, workDayBinding);

            _popupTimer.Start();
        }

        private void UIElement_OnMouseLeave(object sender, MouseEventArgs e)
        {
            // Keeps the popup open while the pointer moves from the row onto the popup itself.
            if (!_loadResourcePopup.IsMouseOver)
            {
                _loadResourcePopup.IsOpen = false;
            }
        }
    }
}
