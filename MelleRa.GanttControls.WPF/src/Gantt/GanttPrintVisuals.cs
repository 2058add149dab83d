/*
 * Turns a Gantt control into one large rendered canvas and hands it out one page-sized window at a
 * time. The first GetVisual call runs PreparePrint, which raises the control's before-print hook
 * and renders one of four outputs into containingCanvas: a screenshot, the chart, the table, or
 * table and chart stitched side by side. It stores the size in desiredSize and rescales it with
 * DeterminePrintingScale; SetPageCount then simulates the page walk to count pages. Each later
 * call shifts the canvas's first child by offsetX and offsetY, moving across and then down.
 * LineBreaksEnforcer keeps vertical breaks on row boundaries and blanks a cut row. Layout changes
 * made for printing are kept in an OriginalState and undone by AfterPrint after the last page or
 * on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// This class generates the visuals that get printed. It is used in
    /// conjunction with a class derived from DocumentPaginator, which requests
    /// one visual per printed page.
    /// </summary>
    public class GanttPrintVisuals : IDisposable
    {

        /// <summary>
        /// Whether the print wysiwyg, chart table, full table
        /// </summary>
        public PrintOptions PrintOptions { get; set; }

        /// <summary>
        /// Access the gantt
        /// </summary>
        private GanttBase Gantt { get; set; }

        /// <summary>
        /// The actual page size.
        /// </summary>
        public Size PageSize { get; set; }

        /// <summary>
        /// Set to true in each GetVisual call and cleared again while more pages remain, so it is
        /// true only after the call that produced the final page; PreparePrint sets it false.
        /// </summary>
        public bool IsLastPagePrinted { get; private set; }

        /// <summary>
        /// Set a constraint for how much you would like the gantt to scale (not stretch) in order to fit
        /// it in a page or pages.
        /// <example>
        /// if you set this value to 3.0 (three), then the gantt will at most occupy one-third vertically
        /// and/or one third horizontally in a page.
        /// </example>
        /// </summary>
        private double _maxZoomOutLevel;
        /// <summary>
        /// One over this value acts as a lower bound on the scale returned by DeterminePrintingScale.
        /// Values below 1.0 are rejected, so the bound never forces the output larger than its natural size.
        /// </summary>
        public double MaxZoomOutLevel
        {
            get
            {
                return _maxZoomOutLevel;
            }

            set
            {
                if (_maxZoomOutLevel != value)
                {
                    if (value < 1.0)
                        throw new Exception("MaxZoomOutLevel setting cannot be < 1.0");
                    _maxZoomOutLevel = value;
                }
            }
        }
        /// <summary>
        /// When printing Visible Chart or Whole Chart, you may choose to have the gantt size automatically scaled
        /// down in order to fit it within a constrained page size or a number of pages. By default, the gantt
        /// does not automatically re-size when printing. 
        /// </summary>
        public double CalculatedZoomOutLevel
        {
            // Reads the scale stored on the enforcer, which PreparePrint creates, so it has a
            // value only once the first page has been requested.
            get
            {
                return _lineBreaksEnforcer.Scale;
            }
        }

        private int _pageCount;

        /// <summary>
        /// Record the total number of pages 
        /// </summary>
        public int PageCount
        {
            get
            {
                return _pageCount;
            }

            private set
            {
                // PageCountKnown is raised only when the count changes; the constructor's
                // assignment of 0 matches the field's default and raises nothing.
                if (_pageCount != value)
                {
                    _pageCount = value;
                    OnPageCountKnown();
                }
            }
        }

        /// <summary>
        /// Incremented once per GetVisual call and never reset, so it counts the pages handed out
        /// so far.
        /// </summary>
        public int CurrentPrintedPage { get; private set; }

        private void OnPageCountKnown()
        {
            if (null != PageCountKnown)
                PageCountKnown(this, EventArgs.Empty);
        }

        public event EventHandler PageCountKnown;

        private bool IsInit { get; set; }

        /// <summary>
        /// Number of pages the content should span across and down; 0 means no constraint in that
        /// direction, as handled by DeterminePrintingScale.
        /// </summary>
        uint _fitGanttWidthInXPages;
        uint _fitGanttHeightInYPages;

        /// <summary>
        /// Top-left corner, in scaled content units, of the next page's window, and the content
        /// size latched from desiredSize; all four return to 0 after the last page.
        /// </summary>
        double offsetY;
        double totalHeight;
        double offsetX;
        double totalWidth;
        int curCanvasIndex;
        /// <summary>
        /// Holds the rendered output as its first child, which GetVisual repositions for each page
        /// and which the white-out strip is laid over.
        /// </summary>
        Canvas containingCanvas;

        public GanttPrintVisuals(GanttBase gantt,
            PrintOptions printOptions,
            Size pageSize) :
            this (gantt, printOptions, pageSize, 0, 0)
        {
            return;
        }

        public GanttPrintVisuals(GanttBase gantt,
            PrintOptions printOptions,
            Size pageSize,
            uint fitGanttWidthInXPages,
            uint fitGanttHeightInYPages)
        {
            PageCount = 0;
            CurrentPrintedPage = 0;
            MaxZoomOutLevel = 5.0;
            PrintOptions = printOptions;
            Gantt = gantt;
            // Stays true until AfterPrintMethod runs, either after the last page or on Dispose.
            Gantt.IsPrinting = true;
            PageSize = pageSize;
            IsInit = false;

            // parameters for when priting a chart or visible chart:
            _fitGanttWidthInXPages = fitGanttWidthInXPages;
            _fitGanttHeightInYPages = fitGanttHeightInYPages;
        }

        /// <summary>
        /// Layout state to restore after printing; null when nothing needs restoring or once it has
        /// been restored.
        /// </summary>
        GanttPrintVisuals.OriginalState endPrintTag = null;

        #region Page Break point enforcers

        /// <summary>
        /// Keeps page breaks on row boundaries below the header and covers the partly cut row at
        /// the bottom of a page with a white strip.
        /// </summary>
        class LineBreaksEnforcer
        {
            /// <summary>
            /// Unscaled header and row heights; the properties multiply them by Scale so breaks
            /// follow the scaled output.
            /// </summary>
            double headerHeight;
            double HeaderHeight
            {
                get
                {
                    return headerHeight * Scale;
                }
            }

            double rowHeight;
            double RowHeight
            {
                get
                {
                    return rowHeight * Scale;
                }
            }
            /// <summary>
            /// A single white canvas reused for every page; ZIndex 10 draws it above the captured
            /// image.
            /// </summary>
            Canvas _whiteOutCanvas;

            public double Scale { get; set; }

            public LineBreaksEnforcer(double headerHeight, double rowHeight)
            {
                this.headerHeight = headerHeight;
                this.rowHeight = rowHeight;
                this.Scale = 1.0;
                _whiteOutCanvas = new Canvas();
                _whiteOutCanvas.Background = new SolidColorBrush(Colors.White) as Brush;
                Panel.SetZIndex(_whiteOutCanvas, 10);
            }

            public void ClearWhiteOutCanvas(Canvas printingCanvas)
            {
                // Must run before InsertWhiteOutCanvas on the same canvas, since the one strip
                // instance can be a child of a panel only once.
                printingCanvas.Children.Remove(_whiteOutCanvas);
            }

            public void InsertWhiteOutCanvas(double yLocation, double printWidth, Canvas printingCanvas)
            {
                _whiteOutCanvas.Width = printWidth;
                Canvas.SetTop(_whiteOutCanvas, yLocation);
                // The gap between a page bottom and its adjusted break is always less than one
                // scaled row, so a strip one row high covers the cut row down to the page edge.
                _whiteOutCanvas.Height = rowHeight * Scale;
                printingCanvas.Children.Add(_whiteOutCanvas);
            }

            public double AdjustPageBreak(double yPageBreak)
            {
                // Counts whole scaled rows that fit below the header and snaps the break to the
                // end of the last one. For example, header 30, row 20, Scale 1 and a break at 500
                // give floor(470 / 20) = 23 rows and a break at 30 + 460 = 490; at Scale 0.5 the
                // same break gives floor(485 / 10) = 48 rows and 495.
                int rowsPerPage = (int)Math.Floor((yPageBreak - HeaderHeight) / RowHeight);
                return HeaderHeight + rowsPerPage * RowHeight;
            }
        }

        LineBreaksEnforcer _lineBreaksEnforcer;
        #endregion

        #region Top design
        /// <summary>
        /// Size of the content to paginate, in output units after any scaling applied in
        /// PreparePrint.
        /// </summary>
        Size desiredSize;

        /// <summary>
        /// Builds containingCanvas and desiredSize for the chosen PrintOptions and sets the
        /// enforcer's Scale; it must run before SetPageCount, which reads both.
        /// </summary>
        private void PreparePrint()
        {
            if (false == IsInit)
            {
                var printEvt = new PrintEventArgs(this);
                Gantt.OnBeforePrint(printEvt);
            }
            IsInit = true;

            // Created before any branch so that SetPageCount and GetVisual can use it; its Scale
            // stays 1.0 unless a branch below changes it.
            _lineBreaksEnforcer = new LineBreaksEnforcer(Gantt.ComputedGridHeaderHeight, Gantt.RowHeight);

            // with chart virtualization, refresh the display indices of the table children before printing
            if (Gantt.UseChartVirtualization && PrintOptions != PrintOptions.WYSIWYG)
                Gantt.RefreshDisplayIndexOfTableChildrenDirect();

            // check to see what to print
            var chosenPrintOption = this.PrintOptions;

            var printableWidth = PageSize.Width;
            var printableHeight = PageSize.Height;

            // Options not listed here return without building any canvas.
            switch (chosenPrintOption)
            {
                default:
                    return;
                case PrintOptions.WYSIWYG:
                case PrintOptions.Chart:
                case PrintOptions.VisibleChart:
                case PrintOptions.Grid:
                    {
                        if (chosenPrintOption == PrintOptions.WYSIWYG)
                        {
                            PrintWysiwyg();
                        }
                        else if (chosenPrintOption == PrintOptions.Chart)
                        {
                            Canvas cvOutput = null;
                            Size calcSize = Size.Empty;
                            PrintChart(true, null,
                                ref cvOutput, ref calcSize,
                                true /* full */, Gantt.GanttChart.ActualWidth /* irrelevant*/);
                        }
                        else if (chosenPrintOption == PrintOptions.VisibleChart)
                        {
                            Canvas cvOutput = null;
                            Size calcSize = Size.Empty;
                            PrintChart(true, null,
                                ref cvOutput, ref calcSize,
                                false /* partial */, Gantt.GanttChart.ActualWidth); 
                        }
                        else if (chosenPrintOption == PrintOptions.Grid)
                        {
                            Canvas cvOutput = null;
                            Size calcSize = Size.Empty;
                            PrintFullTable(true,
                                ref cvOutput, ref calcSize,
                                null);
                        }

                        // see if we need to shrink output based on the printing requirements
                        var fitToScale = DeterminePrintingScale(printableWidth, printableHeight,
                            this.desiredSize,
                            _fitGanttWidthInXPages,
                            _fitGanttHeightInYPages,
                            Gantt.RowHeight,
                            MaxZoomOutLevel);
                        // The enforcer must know the scale so its row-aligned breaks match the
                        // shrunk or enlarged image.
                        _lineBreaksEnforcer.Scale = fitToScale;

                        if (fitToScale != 1.0)
                        {
                            this.desiredSize = new Size(this.desiredSize.Width * fitToScale, this.desiredSize.Height * fitToScale);

                            Canvas resizedCanvas = new Canvas()
                            {
                                Width = this.desiredSize.Width,
                                Height = this.desiredSize.Height
                            };

                            // Re-renders the existing output through a ScaleTransform into a
                            // bitmap rounded up to whole pixels, e.g. 1000 by 600 content at 0.5
                            // gives 500 by 300.
                            var bitMapSource = CanvasCapture(containingCanvas, new Size((int)Math.Ceiling(this.desiredSize.Width), (int)Math.Ceiling(this.desiredSize.Height)), new ScaleTransform { ScaleX = fitToScale, ScaleY = fitToScale });

                            Gantt.AppendAsImageToCanvas(resizedCanvas, bitMapSource, 0, 0);

                            IsLastPagePrinted = false;

                            // A fresh container keeps the rule that the content is the container's
                            // first child, which GetVisual moves for each page.
                            containingCanvas = new Canvas();
                            containingCanvas.Children.Add(resizedCanvas);
                            containingCanvas.Measure(desiredSize);
                            containingCanvas.Arrange(new Rect(desiredSize));
                        }

                        break;
                    }
                case PrintOptions.Full:
                case PrintOptions.Full2:
                    {
                        // Full prints the whole chart and Full2 the visible part, each next to the
                        // full table. The chart is rendered with print false so it does not become
                        // containingCanvas. Its OriginalState is passed on to PrintFullTable so
                        // one record restores both.
                        double totalDesiredWidth = Gantt.GanttChart.ActualWidth;
                        GanttPrintVisuals.OriginalState oState = new GanttPrintVisuals.OriginalState();

                        // chart first
                        Canvas cvChart = null;
                        Size chartSuggestedSize = Size.Empty;
                        PrintChart(false, oState,
                            ref cvChart, ref chartSuggestedSize,
                            chosenPrintOption == PrintOptions.Full, /* full */ totalDesiredWidth);

                        // For Full2 the chart's laid-out width is the chart's on-screen
                        // ActualWidth instead of the top grid's desired width.
                        var totalSizeChart = this.Gantt.GanttChart.TopContainerGrid.DesiredSize;
                        if (chosenPrintOption == PrintOptions.Full2)
                            totalSizeChart = new Size(totalDesiredWidth, totalSizeChart.Height);

                        Canvas cvTable = null;
                        Size tableSuggestedSize = Size.Empty;
                        oState = PrintFullTable(false,
                            ref cvTable, ref tableSuggestedSize,
                           oState);

                        var outputCanvases = new Canvas[] { cvTable, cvChart };
                        // Table size comes from its control's DesiredSize after
                        // BeforePrintFullTable expanded it; index 0 is the table and index 1 the
                        // chart, placed left to right.
                        var outputSizes = new Size[] { Gantt.GetGanttTable().AsControl.DesiredSize, totalSizeChart };

                        endPrintTag = oState;

                        // adding a nice transition between printed table and chart:
                        const double separatorWidth = 5;

                        Size stitchSize = Size.Empty;
                        Canvas cvStitch = null;

                        // For example, a 300 by 800 table and a 900 by 600 chart give a stitched
                        // size of 1205 by 800.
                        stitchSize = new Size(
                            outputSizes[0].Width + outputSizes[1].Width + separatorWidth,
                            (outputSizes[0].Height > outputSizes[1].Height) ? outputSizes[0].Height : outputSizes[1].Height
                           );

                        // apply zoom scaling, here is where it happens:
                        var stitchScale = DeterminePrintingScale(printableWidth, printableHeight,
                            stitchSize,
                            _fitGanttWidthInXPages,
                            _fitGanttHeightInYPages,
                            Gantt.RowHeight,
                            MaxZoomOutLevel);
                        _lineBreaksEnforcer.Scale = stitchScale;

                        cvStitch = new Canvas()
                        {
                            Width = stitchSize.Width * stitchScale,
                            Height = stitchSize.Height * stitchScale
                        };

                        // Each part is captured at the stitch scale into a bitmap rounded up to
                        // whole pixels.
                        var bs = CanvasCapture(outputCanvases[0], new Size((int)Math.Ceiling(outputSizes[0].Width * stitchScale), (int)Math.Ceiling(outputSizes[0].Height * stitchScale)), new ScaleTransform { ScaleX = stitchScale, ScaleY = stitchScale });

                        var horizOffset = 0.0;
                        var vertOffset = 0.0;

                        Gantt.AppendAsImageToCanvas(cvStitch, bs, horizOffset, vertOffset);
                        // The chart starts after the scaled table width plus the scaled separator;
                        // at scale 0.5 with a 300 wide table it sits at 152.5.
                        horizOffset += (outputSizes[0].Width + separatorWidth) * stitchScale;

                        // Chart
                        bs = CanvasCapture(outputCanvases[1], new Size((int)Math.Ceiling(outputSizes[1].Width * stitchScale), (int)Math.Ceiling(outputSizes[1].Height * stitchScale)), new ScaleTransform { ScaleX = stitchScale, ScaleY = stitchScale });

                        Gantt.AppendAsImageToCanvas(cvStitch, bs, horizOffset, vertOffset);


                        IsLastPagePrinted = false;
                        // desiredSize becomes the scaled stitch size, which SetPageCount and
                        // GetVisual paginate.
                        this.desiredSize = new Size(stitchSize.Width * stitchScale, stitchSize.Height * stitchScale);
                        cvStitch.Measure(desiredSize);
                        cvStitch.Arrange(new Rect(desiredSize));

                        containingCanvas = new Canvas();
                        containingCanvas.Children.Add(cvStitch);
                        containingCanvas.Measure(desiredSize);
                        containingCanvas.Arrange(new Rect(desiredSize));

                        break;
                    }
            }
            
        }

        /// <summary>
        /// Returns the factor that fits the content into the requested pages, or 1.0 when neither
        /// page count is set, then raises it to at least 1 / maxZoomLevel. There is no upper bound,
        /// so content smaller than the page area is enlarged.
        /// </summary>
        internal static double DeterminePrintingScale(double printableWidth, double printableHeight,
            Size totalDesiredSize, uint fitInXPages, uint fitInYPages, double rowHeight, double maxZoomLevel)
        {
            // Initalization
            double fitConstraintsScale = 1.0;

            // fit into pages?
            if (fitInXPages > 0 || fitInYPages > 0)
            {
                // determine scale:
                if (fitInYPages == 1 && fitInXPages == 1)
                {
                    // fit it in one page
                    var scaleHorizontal = printableWidth * fitInXPages / totalDesiredSize.Width;
                    var scaleVertical = printableHeight * fitInYPages / totalDesiredSize.Height;
                    // With one page each way the smaller factor wins: 700 by 1000 printable and
                    // 1400 by 1000 content give 0.5 and 1.0, so 0.5.
                    fitConstraintsScale = scaleHorizontal < scaleVertical ? scaleHorizontal : scaleVertical;
                }
                else if (fitInXPages > 0)
                {
                    // When both counts are set but not both 1, only the width count is used, so 2
                    // across and 3 down scales to two page widths.
                    fitConstraintsScale = printableWidth * fitInXPages / totalDesiredSize.Width;
                }
                else if (fitInYPages > 0)
                {
                    fitConstraintsScale = printableHeight * fitInYPages / totalDesiredSize.Height;
                }

                // taking into account possible row header
                var linesPerPage = totalDesiredSize.Height / printableHeight;
                // This value is the number of page heights the scaled content needs, rounded up.
                // One rowHeight per such page is added to the content height as room for rows
                // pushed down by row-aligned breaks, and the scale shrinks in proportion.
                // Continuing the example with rowHeight 20: 1000 / 1000 × 0.5 = 0.5, rounded up to
                // 1, height 1020, scale 0.5 × 1000 / 1020 ≈ 0.49.
                linesPerPage *= fitConstraintsScale;
                linesPerPage = Math.Ceiling(linesPerPage);
                var estimatedHeightOfPage = totalDesiredSize.Height + linesPerPage * rowHeight;

                fitConstraintsScale = fitConstraintsScale * totalDesiredSize.Height / estimatedHeightOfPage;
            }

            // honoring limit to how much we want to shrink the gantt
            if (fitConstraintsScale < 1.0 / maxZoomLevel)
            {
                // With the default MaxZoomOutLevel of 5 the scale never goes below 0.2.
                fitConstraintsScale = 1.0 / maxZoomLevel;
            }

            return fitConstraintsScale;
        }

        /// <summary>
        /// Captures the control as it appears on screen at 96 DPI; desiredSize uses the control's
        /// ActualWidth and ActualHeight.
        /// </summary>
        private void PrintWysiwyg()
        {
            var screenShot = CaptureScreen(Gantt, 96, 96);

            Image imScreenShot = new Image();
            imScreenShot.Source = screenShot;

            Canvas mainCanvas = new Canvas();
            mainCanvas.Children.Add(imScreenShot);
            mainCanvas.Measure(PageSize);
            mainCanvas.Arrange(new Rect(PageSize));

            this.containingCanvas = mainCanvas;
            this.desiredSize = new Size(Gantt.ActualWidth, Gantt.ActualHeight);
        }

        /// <summary>
        /// Renders the chart's top grid as an image on a new canvas, either whole or only the
        /// scrolled-into-view slice of width chartWidth. When print is true the canvas becomes the
        /// print output. Either way it is returned through canvasOut with its size, and the
        /// OriginalState from PrepareChartForPrinting is returned for later restoring.
        /// </summary>
        private OriginalState PrintChart(bool print, OriginalState state,
            ref Canvas canvasOut, ref Size calculatedDesiredSize,
            bool full, double chartWidth)
        {
            var chart = Gantt.GanttChart.TopContainerGrid;

            // Below, a chart shorter than the page is captured through the brush path of
            // CaptureScreen with offset 0, and a taller one by rendering it directly.
            OriginalState oState = Gantt.PrepareChartForPrinting(state, full);

            // resizing calculation
            var totalSize = chart.DesiredSize;

            // take a screenshot of the chart area alone
            var screenShot = chart.DesiredSize.Height < PageSize.Height ?
                    CaptureScreen(chart, 96, 96, 0, Double.NaN)
                    :
                    CaptureScreen(chart, 96, 96);

            Canvas canvasChart = new Canvas();
            canvasChart.Children.Clear();
            if (full)
            {
                Image outputImage = new Image();
                outputImage.Source = screenShot;
                canvasChart.Children.Add(outputImage);
            }
            else
            {
                // The scroll offset decides which slice of the full screenshot is kept.
                var offsetX = Gantt.GanttChart.ScrollViewerElement.HorizontalOffset;

                // slice out the visible portion only
                var outputCanvas = new Canvas();

                // Shifting the full image left by the scroll offset brings the visible part to the
                // canvas origin; with Stretch.None the image keeps its natural scale and is cut at
                // offsetX + chartWidth instead of being squeezed.
                AppendAsImageToCanvas(outputCanvas, screenShot, -offsetX);
                ((Image)outputCanvas.Children[0]).Stretch = Stretch.None;
                ((Image)outputCanvas.Children[0]).Width = offsetX + chartWidth;

                totalSize = new Size(chartWidth, totalSize.Height);

                outputCanvas.Measure(totalSize);
                outputCanvas.Arrange(new Rect(totalSize));

                // The second capture is only chartWidth wide, so everything right of the visible
                // slice is dropped.
                var outputScreenshot = CaptureScreen(outputCanvas, 96, 96, offsetX, chartWidth);

                Image chartImage = new Image();
                chartImage.Source = outputScreenshot;
                chartImage.HorizontalAlignment = HorizontalAlignment.Left;
                canvasChart.Children.Add(chartImage);

            }
            // Measured and arranged at the page size so the canvas has a layout before it is used.
            canvasChart.Measure(PageSize);
            canvasChart.Arrange(new Rect(PageSize));

            if (print)
            {
                this.endPrintTag = oState;
                containingCanvas = canvasChart;
                desiredSize = totalSize;
                IsLastPagePrinted = false;
            }

            // Returned whether or not print is set, so the Full path can stitch the chart itself.
            calculatedDesiredSize = totalSize;
            canvasOut = canvasChart;
            return oState;
        }

        /// <summary>
        /// Adds the bitmap as an Image placed canvasLeft from the left and updates layout at once
        /// so a following capture sees it.
        /// </summary>
        private void AppendAsImageToCanvas(Canvas canvas, BitmapSource bs, double canvasLeft)
        {
            // Create an image and set it to the screenshot
            Image screenShotImage = new Image();
            screenShotImage.Source = bs;

            // Place that image on our canvas
            canvas.Children.Add(screenShotImage);
            Canvas.SetLeft(screenShotImage, canvasLeft);
            canvas.UpdateLayout();
        }

        /// <summary>
        /// Expands the table so every row and column is visible and captures it at 96 DPI on a new
        /// canvas. When print is true, that canvas becomes the print output with the table's
        /// DesiredSize. The returned state records what BeforePrintFullTable changed.
        /// </summary>
        private OriginalState PrintFullTable(bool print,
            ref Canvas canvasOut, ref Size calculatedDesiredSize,
             OriginalState oState)
        {
            IGanttTableBase gridTable = this.Gantt.GetGanttTable();
            // Passing the chart's state in lets the chart and table share one OriginalState.
            OriginalState state = BeforePrintFullTable(oState, this.Gantt);

            var ganttTableScreenshot = CaptureScreen(gridTable.AsControl, 96, 96);

            Image imGanttTable = new Image();
            imGanttTable.Source = ganttTableScreenshot;

            Canvas mainCanvas = new Canvas();
            mainCanvas.Children.Add(imGanttTable);
            mainCanvas.Measure(PageSize);
            mainCanvas.Arrange(new Rect(PageSize));

            if (print)
            {
                calculatedDesiredSize = gridTable.AsControl.DesiredSize;
                this.endPrintTag = state;
                this.containingCanvas = mainCanvas;
                this.desiredSize = calculatedDesiredSize;
                IsLastPagePrinted = false;
            }

            canvasOut = mainCanvas;
            return state;
        }

        /// <summary>
        /// Simulates the walk GetVisual takes across and then down the content, counting one page
        /// per step, so both must advance the same way for PageCount to match the pages produced.
        /// For example, take content 1500 by 2000, pages 700 by 1000, header 30 and row 20 at scale
        /// 1. That gives three pages per band, bands starting at 0, 990 and 1990, and the next
        /// break at 2990 ends the walk at 9 pages.
        /// </summary>
        private void SetPageCount(double printableWidth, double printableHeight)
        {
            int currentPage = 0;

            // An unlimited page size in both directions means the whole content fits on one page.
            if (printableWidth == Double.MaxValue && printableHeight == Double.MaxValue)
            {
                PageCount = 1;
                return;
            }

            double subtractY = 0;
            double subtractX = 0;
            // 0 default
            double yPos = 0;
            double xPos = 0;

            // These hold the content width and height for the walk.
            if (subtractY == 0) subtractY = desiredSize.Height;
            if (subtractX == 0) subtractX = desiredSize.Width;

            bool done = false;
            while (!done)
            {
                done = true;

                // update the X
                xPos += printableWidth;

                // Another page is needed in this band while the right edge is still short of the
                // content width.
                if (xPos < subtractX)
                {
                    done = false;
                }
                else
                {
                    // update the Y, and reset the X (for another row)
                    yPos += printableHeight;

                    // change location of yPos such that never a page break occurs in the middle of row or header!
                    yPos = this._lineBreaksEnforcer.AdjustPageBreak(yPos);

                    // yPos is already row-aligned here, so each band starts where the previous
                    // band's last whole row ended.
                    if (yPos < subtractY)
                    {
                        done = false;
                        xPos = 0;
                    }
                    else
                    {
                        xPos = yPos = 0;
                        subtractY = subtractX = 0;
                    }

                }
                currentPage++;
            }
            PageCount = currentPage;
        }

        /// <summary>
        /// Returns the next page of the output; pageNumber is not read, so pages come in call
        /// order. The first call prepares the output and counts pages, using the printable size
        /// when PageSize is empty. Every call returns the same containingCanvas instance, with its
        /// content shifted to the current page.
        /// </summary>
        public Visual GetVisual(int pageNumber, double printableWidth, double printableHeight)
        {
                if (false == IsInit)
                {
                    if (this.PageSize == Size.Empty)
                    {
                        this.PageSize = new Size(printableWidth, printableHeight);
                    }
                    PreparePrint();
                    SetPageCount(printableWidth, printableHeight); //Pages are known at this point.     
                }

                // Removes the strip added for the previous page before a new one may be inserted.
                _lineBreaksEnforcer.ClearWhiteOutCanvas(containingCanvas);

                CurrentPrintedPage++;
                // Assumed to be the last page until the advance below finds more content.
                IsLastPagePrinted = true;

                // Latched on the first page after a start or a reset, from the desiredSize that
                // PreparePrint computed.
                if (totalHeight == 0) totalHeight = desiredSize.Height;
                if (totalWidth == 0) totalWidth = desiredSize.Width;

                // Moving the content by the negative offsets brings this page's window to the
                // canvas origin.
                var theChild = containingCanvas.Children[0];
                Canvas.SetTop(theChild, -offsetY);
                Canvas.SetLeft(theChild, -offsetX);

                // Only a page that ends inside the content can cut a row; the break is aligned the
                // same way the next page's top will be.
                if (offsetY + printableHeight < totalHeight)
                {
                    var yBreak = this._lineBreaksEnforcer.AdjustPageBreak(offsetY + printableHeight);

                    // When the aligned break is above the page bottom, the strip is placed at the
                    // break relative to this page. For example, offsetY 0, height 1000 and break
                    // 990 blank from 990 down, and that row prints whole at the top of the next
                    // page.
                    if (yBreak < offsetY + printableHeight)
                        this._lineBreaksEnforcer.InsertWhiteOutCanvas(yBreak - offsetY, printableWidth, this.containingCanvas);

                }

                // With an unlimited page in both directions the offsets never move, so a single
                // call produces the only page.
                if (printableWidth != Double.MaxValue || printableHeight != Double.MaxValue)
                {
                    offsetX += printableWidth;
                    if (offsetX < totalWidth)
                    {
                        IsLastPagePrinted = false;
                    }
                    else
                    {
                        // At the right edge, move down one page and back to column 0, snapping the
                        // new top to a row boundary exactly as SetPageCount does.
                        offsetY += printableHeight;
                        // change location of yPos such that never a page break occurs in the middle of row or header!
                        offsetY = this._lineBreaksEnforcer.AdjustPageBreak(offsetY);

                        if (offsetY < totalHeight)
                        {
                            IsLastPagePrinted = false;
                            offsetX = 0;
                        }
                        else
                        {
                            // All offsets and latched sizes return to 0, so a further call would
                            // start over from the top-left.
                            offsetX = offsetY = 0;
                            totalHeight = totalWidth = 0;
                        }
                    }
                }
                // Restores the Gantt's layout once the final page has been produced.
                if (IsLastPagePrinted)
                    AfterPrintMethod();

                containingCanvas.Measure(PageSize);
                containingCanvas.Arrange(new Rect(PageSize));
                return containingCanvas;
            
        }

        /// <summary>
        /// Passing NaN for both selects the direct render path of the overload below.
        /// </summary>
        internal static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY)
        {
            return CaptureScreen(target, dpiX, dpiY, Double.NaN, Double.NaN);
        }

        /// <summary>
        /// Renders target into a 32-bit premultiplied bitmap at the given DPI, sized from its
        /// descendant bounds, or returns null for a null target.
        /// </summary>
        internal static BitmapSource CaptureScreen(Visual target, double dpiX, double dpiY,
            double horzOffset, double customWidth)
        {
            if (target == null)
            {
                return null;
            }

            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);
            RenderTargetBitmap rtb = null;

            // Setting either horzOffset or customWidth selects a path that paints target through a
            // VisualBrush into a rectangle of the bounds' size at the origin, on a bitmap
            // customWidth wide; horzOffset only selects this path and does not move the drawing.
            if (Double.IsNaN(horzOffset) == false || Double.IsNaN(customWidth) == false)
            {
                if (Double.IsNaN(horzOffset))
                    horzOffset = 0;
                if (Double.IsNaN(customWidth))
                    customWidth = bounds.Size.Width;

                // Pixel size is the size in device-independent units times dpi / 96, truncated, so
                // 500 units at 192 DPI give 1000 pixels.
                var bmpCopiedWidth = (int)(customWidth * dpiX / 96);
                var bmpCopiedHeight = (int)(bounds.Height * dpiY / 96);

                rtb = new RenderTargetBitmap(bmpCopiedWidth, bmpCopiedHeight, dpiX, dpiY, PixelFormats.Pbgra32);

                DrawingVisual dv = new DrawingVisual();
                using (DrawingContext dc = dv.RenderOpen())
                {
                    Func<Visual, VisualBrush> vb = (v) =>
                    {
                        return new VisualBrush(v) { Stretch = Stretch.None /* Stretch.None is important, so that we don't distort images while zooming-out */ };
                    };

                    Func<Rect, System.Windows.Media.Pen, Brush, Action<VisualBrush>> rect = (dimension, pen, brush) =>
                    {
                        return (v) =>
                        {
                            dc.DrawRectangle(brush, pen, new Rect(new Point(), dimension.Size));
                        };
                    };

                    // The inner action ignores its argument, so passing null just draws the
                    // rectangle.
                    rect(bounds, null, vb(target))(null);
                }

                rtb.Render(dv);
            }
            else
            {
                // The direct path uses the bounds in units as the pixel size, truncated, whatever
                // DPI is passed.
                rtb = new RenderTargetBitmap((int)bounds.Width, (int)bounds.Height, dpiX, dpiY, PixelFormats.Pbgra32);
                rtb.Render(target);
            }

            return rtb;
        }

        /// <summary>
        /// Captures with the canvas's RenderTransform set to null for the duration.
        /// </summary>
        internal static BitmapSource CanvasCapture(Canvas mainCanvas, Size size)
        {
            return CanvasCapture(mainCanvas, size, null);
        }

        /// <summary>
        /// Renders mainCanvas at 96 DPI into a bitmap of the given size, truncated to whole pixels,
        /// with renderTransform applied, then puts the canvas's own transform back. Callers in this
        /// class pass sizes already rounded up, so nothing is lost to truncation.
        /// </summary>
        internal static BitmapSource CanvasCapture(Canvas mainCanvas, Size size, ScaleTransform renderTransform)
        {
            var originalRenderTransform = mainCanvas.RenderTransform;

            mainCanvas.RenderTransform = renderTransform;

            // Layout runs at the target size; the ScaleTransform acts after layout, so scaled
            // content fits the scaled size.
            mainCanvas.Measure(size);
            mainCanvas.Arrange(new Rect(size));

            RenderTargetBitmap rbmp = new RenderTargetBitmap((int)(size.Width), (int)(size.Height), 96, 96, PixelFormats.Pbgra32);
            rbmp.Render(mainCanvas);

            mainCanvas.RenderTransform = originalRenderTransform;

            return rbmp;
        }

        #endregion Top design

        #region Bottom design

        /// <summary>
        /// Save the table state and prepare the table for printing
        /// </summary>
        internal static GanttPrintVisuals.OriginalState BeforePrintFullTable(
            GanttPrintVisuals.OriginalState oState, 
            GanttBase Gantt)
        {
            // Table printout
            IGanttTableBase gridTable = Gantt.GetGanttTable();

            // Reusing a passed-in state keeps the chart's saved values alongside the table's.
            GanttPrintVisuals.OriginalState originalState = (oState == null) ? new GanttPrintVisuals.OriginalState() : oState;

            // The top grid container's first row and column are saved before they are resized
            // below.
            originalState.GridRowHeight = Gantt.TopGridContainer.RowDefinitions[0].Height;
            originalState.GridColWidth = Gantt.TopGridContainer.ColumnDefinitions[0].Width;


            originalState.RowHeaderWidth = gridTable.RowHeaderWidth;
            originalState.RowHeight = gridTable.GridRowHeight;

            // One saved width per current column, restored by index in AfterPrint.
            originalState.ColumnWidths = new List<object>();
            for (var idx = 0; idx < gridTable.ColCount; idx++)
            {
                originalState.ColumnWidths.Add(gridTable.GetColWidth(idx));
            }

            originalState.HorzScrollBarVisibility = gridTable.GetHorzScrollBarVisibilityState();
            gridTable.HideHorzScrollBar();

            originalState.IsPrintingTable = true;

            // The grid is expanded to its full height and width and laid out at once, so the
            // capture in PrintFullTable sees every row and column.
            gridTable.SetRealWidthsAndHeightsOnGrid();
            Gantt.TopGridContainer.RowDefinitions[0].Height = new GridLength(gridTable.CalculateGridDesiredHeight());
            Gantt.TopGridContainer.ColumnDefinitions[0].Width = new GridLength(gridTable.CalculateGridDesiredWidth());
            Gantt.TopGridContainer.UpdateLayout();

            return originalState;
        }

        /// <summary>
        /// Clears IsPrinting and restores the saved state at most once, since endPrintTag is nulled
        /// afterwards; a second call, such as from Dispose after the last page, only clears
        /// IsPrinting.
        /// </summary>
        private void AfterPrintMethod()
        {
            Gantt.IsPrinting = false;

            if (endPrintTag != null)
            {
                AfterPrint(this.endPrintTag, this.Gantt);
                this.endPrintTag = null;
            }
        }

        /// <summary>
        /// Clears both print canvases and forces a garbage collection before restoring, which is
        /// skipped if the last page already restored.
        /// </summary>
        public void Dispose()
        {
            Gantt.PrintCanvas.Children.Clear();
            Gantt.PrintCanvas2.Children.Clear();
            System.GC.Collect();
            AfterPrintMethod();
        }

        /// <summary>
        /// Snapshot of the chart and table settings changed for printing; the IsPrinting flags tell
        /// AfterPrint which parts to restore.
        /// </summary>
        internal class OriginalState
        {
            public OriginalState()
            {
                ChartScrollPos = 0;
            }
            public bool IsPrintingChart { get; set; }
            public bool IsPrintingVisibleChart { get; set; }
            public bool IsPrintingTable { get; set; }

            public GridLength GridRowHeight { get; set; }
            public GridLength GridColWidth { get; set; }

            public double RowHeaderWidth { get; set; }
            public double RowHeight { get; set; }
            public List<object> ColumnWidths { get; set; }

            public double ChartScrollPos { get; set; }

            public object HorzScrollBarVisibility { get; set; }

            public Nullable<Boolean> ResizeToFit { get; set; }

            public DateTime AnchorTime { get; set; }
        }

        /// <summary>
        /// Clean up after print state(s)
        /// </summary>
        internal static void AfterPrint(GanttPrintVisuals.OriginalState originalState, GanttBase Gantt)
        {
            // The chart part runs for whole or visible chart printing. The scroll position is
            // restored only for whole chart printing, and only when the chart is not resizing to
            // fit and has a scroll viewer.
            if (originalState.IsPrintingChart || originalState.IsPrintingVisibleChart)
            {
                Gantt.GanttChart.TopContainerGrid.Background = null;
                Gantt.GanttChart.AfterPrint();
                if (originalState.IsPrintingChart)
                {
                    // restore the scroll position: for chart printing only
                    if (Gantt.GanttChart.ResizeToFit == false && Gantt.GanttChart.ScrollViewerElement != null)
                    {
                        Gantt.GanttChart.ScrollViewerElement.ScrollToHorizontalOffset(originalState.ChartScrollPos);
                    }
                }
            }

            // Puts back the container's first row and column, the row header width, each column
            // width by index, the row height and the scrollbar state; it expects the same column
            // count as when the widths were saved.
            if (originalState.IsPrintingTable)
            {
                Gantt.TopGridContainer.RowDefinitions[0].Height = originalState.GridRowHeight;
                Gantt.TopGridContainer.ColumnDefinitions[0].Width = originalState.GridColWidth;

                var table = Gantt.GetGanttTable();
                table.RowHeaderWidth = originalState.RowHeaderWidth;
                for (var idx = 0; idx < table.ColCount; idx++)
                {
                    table.SetColWidth(idx, originalState.ColumnWidths[idx]);
                }
                table.GridRowHeight = originalState.RowHeight;
                table.SetHorzScrollBarVisibilityState(originalState.HorzScrollBarVisibility);
                table.AsControl.UpdateLayout();
            }
        }

        #endregion Bottom design
    }
}
