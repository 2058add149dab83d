/*
 * Prints a Gantt control by turning a chosen part of it into a FixedDocument of page tiles. The
 * constructor does all the work: it sets IsPrinting, PreparePrint picks and resizes the element
 * named by PrintOptions while saving the prior state, and GetFixedDocument slices that element
 * across pages. The control stays in this print layout until Dispose puts the saved sizes,
 * alignment and chart settings back. Dispose must therefore be called once the document has been
 * printed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttPaginatorProvider : IDisposable
    {
        PrintOptions printOptions;
		Size _pageSize;
		Size _visibleSize;
        Size _leftTopMargin;
        GanttBase ganttBase;
        /// <summary>
        /// State returned by the print-preparation helpers and handed back to AfterPrint in
        /// Dispose; it stays null for WYSIWYG.
        /// </summary>
        GanttPrintVisuals.OriginalState originalState;
        /// <summary>
        /// Requested page counts across and down, passed to the scale calculation; the shorter
        /// constructor passes 0 for both.
        /// </summary>
        uint _fitGanttWidthInXPages;
        uint _fitGanttHeightInYPages;
        /// <summary>
        /// Sizes saved before preparation. Dispose restores them only when resetGridSize or
        /// resetChartWidth is set.
        /// </summary>
        double gheight, gwidth;
        bool resetGridSize, resetChartWidth;
        double gcwidth;
        GanttBase Gantt
        {
            get
            {
                return this.ganttBase;
            }
        }
        public GanttPaginatorProvider(GanttBase ganttBase,PrintOptions printOptions, Size totalPageSize, Size printableAreaSize, Size leftTopMargins)
            :
            this(ganttBase, printOptions, totalPageSize, printableAreaSize, leftTopMargins, 0, 0)
        { }
        public GanttPaginatorProvider(GanttBase ganttBase, PrintOptions printOptions, Size totalPageSize, Size printableAreaSize, Size leftTopMargins, uint fitGanttWidthInXPages, uint fitGanttHeightInYPages)
        {
            this.ganttBase = ganttBase;
            this.printOptions = printOptions;
            _leftTopMargin = leftTopMargins;
            _pageSize = totalPageSize;
            _visibleSize = printableAreaSize;
            _fitGanttHeightInYPages = fitGanttHeightInYPages;
            _fitGanttWidthInXPages = fitGanttWidthInXPages;
            // IsPrinting stays true from here until Dispose.
            this.Gantt.IsPrinting = true;
            var actualToPrint = PreparePrint();
            FixedDocument = GetFixedDocument(actualToPrint, _pageSize, _visibleSize, _leftTopMargin.Width, _leftTopMargin.Height);
        }
        private FrameworkElement PreparePrint()
        {
            // Captured before any case changes the sizes. A WPF Width or Height that was never set
            // is NaN, and restoring NaN returns the control to automatic sizing.
            gheight = ganttBase.Height;
            gwidth = ganttBase.Width;
            gcwidth = ganttBase.GanttChart.Width;
            resetGridSize = false;

            //raise Before print event
            PrintEventArgs pe = new PrintEventArgs();
            ganttBase.OnBeforePrint(pe);

            // Display indices are refreshed only for virtualized charts, and not for WYSIWYG.
            if (this.Gantt.UseChartVirtualization && printOptions != PrintOptions.WYSIWYG)
            {
                Gantt.RefreshDisplayIndexOfTableChildrenDirect();
            }

            FrameworkElement toPrint = null;

            switch (this.printOptions)
            {
                case PrintOptions.WYSIWYG:
                    // The whole control is printed as shown. No state is saved, so Dispose
                    // restores only IsPrinting and the chart alignment.
                    toPrint = ganttBase;
                    break;
                case PrintOptions.Chart:
                    //The chart only
                    this.originalState = Gantt.PrepareChartForPrinting(null,true);
                    toPrint = ganttBase.GanttChart.TopContainerGrid;
                    break;
                case PrintOptions.VisibleChart:
                    //The chart only
                    this.originalState = new GanttPrintVisuals.OriginalState();
                    originalState.ResizeToFit = ganttBase.GanttChart.ResizeToFit;

                    DateTime startTime = ganttBase.GanttChart.VisualStartTime;
                    originalState.AnchorTime = ganttBase.GanttChart.AnchorTime;
                    if (!ganttBase.GanttChart.ResizeToFit)
                    {
                        ganttBase.GanttChart.ResizeToFit = true;
                        ganttBase.GanttChart.AnchorTime = startTime;
                    }
                    this.Gantt.PrepareChartForPrinting(originalState,false);
                    toPrint = ganttBase.GanttChart.TopContainerGrid;
                    break;
                case PrintOptions.Grid:
                    // The table is expanded for printing and its control is printed alone.
                    this.originalState = GanttPrintVisuals.BeforePrintFullTable(null, Gantt);
                    toPrint = ganttBase.GetGanttTable().AsControl;
                    break;
                case PrintOptions.Full:
                    // Full prints table and chart together. The chart width is set to its content
                    // grid width, then the control is sized to table width plus 10 plus chart
                    // width; for example 400 + 10 + 1200 = 1610. Each UpdateLayout makes the
                    // following ActualWidth and ActualHeight reads reflect the new sizes.
                    ganttBase.GanttChart.TopContainerGrid.VerticalAlignment = VerticalAlignment.Top;
                    this.originalState = Gantt.PrepareChartForPrinting(null,true);
                    GanttPrintVisuals.BeforePrintFullTable(this.originalState,this.Gantt);
                    this.ganttBase.GanttChart.Width = ganttBase.GanttChart.TopContainerGrid.ActualWidth;
                    ganttBase.GanttChart.UpdateLayout();
                    resetChartWidth = true;
                    toPrint = this.ganttBase.TopGridContainer;
                    ganttBase.Height = ganttBase.TopGridContainer.ActualHeight;
                    ganttBase.Width = ganttBase.GetGanttTable().AsControl.ActualWidth +10+ ganttBase.GanttChart.ActualWidth;
                    ganttBase.UpdateLayout();
                    resetGridSize = true;
                    break;
                case PrintOptions.Full2:
                    ganttBase.GanttChart.TopContainerGrid.VerticalAlignment = VerticalAlignment.Top;
                    // Like Full, but passes false and sizes the control to the container's current
                    // actual size without widening the chart.
                    this.originalState = Gantt.PrepareChartForPrinting(null,false);
                    GanttPrintVisuals.BeforePrintFullTable(this.originalState, this.Gantt);
                    toPrint = this.ganttBase.TopGridContainer;
                    ganttBase.Height = ganttBase.TopGridContainer.ActualHeight;
                    ganttBase.Width = ganttBase.TopGridContainer.ActualWidth;
                    ganttBase.UpdateLayout();
                    resetGridSize = true;
                    break;
            }
            return toPrint;
        }

		public FixedDocument FixedDocument { get; private set; }

		/// <summary>
		/// Alignment is always set back to Stretch, whatever it was before printing.
		/// </summary>
		public void Dispose()
		{
            Gantt.IsPrinting = false;
            ganttBase.GanttChart.TopContainerGrid.VerticalAlignment = VerticalAlignment.Stretch;
            if(resetGridSize)
            {
                ganttBase.Height = gheight;
                ganttBase.Width = gwidth;
            }
            if(resetChartWidth)
            {
                ganttBase.GanttChart.Width = gcwidth;
            }
            if (this.originalState != null)
            {
                if (originalState.ResizeToFit != null)
                {
                    // The chart settings are written back only when ResizeToFit differs from the
                    // saved value, which happens when VisibleChart switched it on.
                    if((bool)originalState.ResizeToFit != ganttBase.GanttChart.ResizeToFit)
                    {
                        ganttBase.GanttChart.ResizeToFit = (bool)originalState.ResizeToFit;
                        ganttBase.GanttChart.AnchorTime = originalState.AnchorTime;
                    }
                }
                GanttPrintVisuals.AfterPrint(originalState, Gantt);
            }
        }

        /// <summary>
        /// Override point for callers that need a customised document instance.
        /// </summary>
        protected virtual FixedDocument CreateFixedDocument()
        {
            return new FixedDocument();
        }
        /// <param name="visibleSize">Size of the part of the page that can be occupied by the Gantt part</param>
        private FixedDocument GetFixedDocument(FrameworkElement toPrint, Size pageSize, Size visibleSize, double leftMargin, double topMargin)
        {
            FixedDocument fdoc = CreateFixedDocument();
            // Uses the element's actual size after preparation, so the layout changes above must
            // already have taken effect.
            var toPrintSize = new Size(toPrint.ActualWidth, toPrint.ActualHeight);
            // The scale is computed from the printable area, the content size, the requested page
            // counts, the row height and a fixed 5.
            var ratio = GanttPrintVisuals.DeterminePrintingScale(visibleSize.Width, visibleSize.Height, toPrintSize,
                _fitGanttWidthInXPages, _fitGanttHeightInYPages, ganttBase.RowHeight, 5);
            Stretch viewboxStretch = Stretch.None;
            // At any scale other than 1, the element is rendered to a 96 DPI bitmap at its actual
            // size, and that image is tiled with Uniform stretch. At scale 1 the live visual is
            // tiled without stretch.
            if (ratio != 1.0)
            {
            	RenderTargetBitmap image = new RenderTargetBitmap((int)toPrint.ActualWidth, (int)toPrint.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            	image.Render(toPrint);
            	toPrint = new Image() { Source = image };
                viewboxStretch = Stretch.Uniform;
            }
            // The step in content units is the printable size divided by the scale. With content
            // 2000x900, a printable area of 700x1000 and a scale of 0.5, the steps are 1400 by
            // 2000. That gives columns starting at 0 and 1400 and a single row, so 2 pages. Pages
            // are added column by column, top to bottom within each column.
            for (double i = toPrintSize.Width, j = 0; j < i; j = j + visibleSize.Width / ratio)
                for (double k = toPrintSize.Height, l = 0; l < k; l = l + visibleSize.Height / ratio)
                {
                    // Create a different visual brush for each page. Main reason for this is that visual brush uses the viewbox of the actual visual
                    // you try to brush. If you use a visual brush for three pages then the viewboxes get all messed up.
                    VisualBrush Mypvb = new VisualBrush(toPrint);
                    Mypvb.Stretch = viewboxStretch;
                    Mypvb.AlignmentX = AlignmentX.Left;
                    Mypvb.AlignmentY = AlignmentY.Top;
                    Mypvb.ViewboxUnits = BrushMappingMode.Absolute;
                    Mypvb.TileMode = TileMode.None;

                    // This dimensiones are important
                    Mypvb.Viewbox = new Rect(j, l, visibleSize.Width / ratio, visibleSize.Height / ratio);

                    PageContent page1Content = new PageContent();
                    FixedPage page = new FixedPage();
                    ((IAddChild)page1Content).AddChild(page);
                    fdoc.Pages.Add(page1Content);
                    // The page takes the full page size, while the canvas below is offset by the
                    // margins and sized to the printable area.
                    page.Width = pageSize.Width;
                    page.Height = pageSize.Height;

                    Canvas newCanvas = new Canvas();
                    FixedPage.SetLeft(newCanvas, leftMargin);
                    FixedPage.SetTop(newCanvas, topMargin);
                    // Set the same size as the page to print
                    newCanvas.Width = visibleSize.Width;
                    newCanvas.Height = visibleSize.Height;

                    newCanvas.Background = Mypvb;
                    page.Children.Add(newCanvas);
                }
            return fdoc;
        }
    }
}
