/*
 * Turns Gantt chart pages into printer pages with an optional header and footer. A GanttPaginator,
 * sized to the printable area (page size minus the margin on each side), supplies the chart image
 * for each page. GetPage clips that image to the area, squeezes it vertically to leave room for a
 * bordered header with the plan name and a bottom-right page-number footer, then shifts everything
 * by the printer margin. All page building runs on the Gantt view's dispatcher. PageRendering
 * reports the 1-based page number before each page is built, and the page count is fixed at
 * construction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.GanttControl.Tools;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    public class GanttRenderedPaginator : DocumentPaginator
    {
        #region Constanst

        /// <summary>
        /// Spacing values below are in WPF device-independent units. FooterContentYSpace and
        /// PageFooterMargin.Height are also subtracted from the image height whenever a header or
        /// footer is shown.
        /// </summary>
        private const double FooterContentYSpace = 4D;
        private const double FooterTextSize = 12D;
        private const double HeaderTextSize = 16D;
        private const double HeaderBorderThickness = 1D;
        private const int HeaderMaxTextLine = 2;
        private static readonly Size PageFooterMargin = new Size(4, 8);
        private static readonly Size PageHeaderMargin = new Size(0, 4);
        private static readonly Size HeaderTextBorderMargin = new Size(4, 4);
        private static readonly Brush TextBrush = Brushes.Black;
        private static readonly Brush HeaderBorderBrush = Brushes.Gray;
        private const string TextFontFamily = "Arial";

        #endregion

        #region Fields
        
        private readonly Size _printerPageSize;
        private readonly Size _printerMargin;
        private readonly GanttPaginator _paginator;
        private readonly Size _contentSize;
        private readonly bool _showPageNumber;
        private readonly bool _showHeader;
        private readonly string _planName;
        private readonly bool _isFitOnPage;
        /// <summary>
        /// Offset added to the zero-based page index when numbering footers.
        /// </summary>
        private readonly int _startingPageNumber;

        #endregion

        #region Constructors

        /// <summary>
        /// startingPageNumber defaults to 0, so footers start at page 1. The GanttPaginator is
        /// created here with the content size and the requested area, so its page count, and
        /// therefore this one's, is known before any page is requested.
        /// </summary>
        public GanttRenderedPaginator(View.PlanGantt.SyrelinGanttControl gantt, Size printerPageSize, Size printerMargin, bool showHeader, bool showPageNumber, string planName, GanttArea area, bool isFitOnPage, int startingPageNumber = 0)
        {
            _printerPageSize = printerPageSize;
            _printerMargin = printerMargin;
            _showHeader = showHeader;
            _showPageNumber = showPageNumber;
            _planName = planName;
            _isFitOnPage = isFitOnPage;
            _startingPageNumber = startingPageNumber;
            _contentSize = GetContainerSize(printerPageSize, printerMargin);
            _paginator = new GanttPaginator(gantt, new ImageExportSettings(_contentSize, true, area), _isFitOnPage);
            PageCount = _paginator.PageCount;
            MaximumPagesCount = PageCount;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Total shown after "of" in each footer. It starts equal to PageCount and, because it is
        /// settable, can be changed to differ from it.
        /// </summary>
        public int MaximumPagesCount { get; set; }

        #endregion

        #region Methods

        
        /// <summary>
        /// Subtracts the margin on both sides: an 800 x 1000 page with a 40 x 50 margin leaves 720
        /// x 900 for content.
        /// </summary>
        private Size GetContainerSize(Size pageSize, Size margin)
        {
            double width = pageSize.Width - 2D * margin.Width;
            double height = pageSize.Height - 2D * margin.Height;

            return new Size(width, height);
        }

        public event Action<PageRenderingEventArgs> PageRendering;

        public override bool IsPageCountValid => true;

        public override int PageCount { get; }

        /// <summary>
        /// Reads and writes go straight to the inner GanttPaginator.
        /// </summary>
        public override Size PageSize
        {
            get { return _paginator.PageSize; }
            set { _paginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source => _paginator?.Source;

        private void RaisePageRendering(int currentPageNumber)
        {
            if (PageRendering == null)
            {
                return;
            }

            PageRenderingEventArgs eventArgs = new PageRenderingEventArgs(currentPageNumber, PageCount);
            PageRendering.Invoke(eventArgs);
        }

        /// <summary>
        /// Shifts a page box by the printer margin, matching the translation applied to the page
        /// visual. An empty Rect is returned unchanged because its coordinates are not real
        /// positions.
        /// </summary>
        private Rect Move(Rect rect)
        {
            if (rect.IsEmpty)
            {
                return rect;
            }

            return new Rect(rect.Left + _printerMargin.Width, rect.Top + _printerMargin.Height, rect.Width, rect.Height);
        }

        /// <summary>
        /// Everything runs inside Dispatcher.Invoke on the Gantt view's thread, because WPF visuals
        /// may only be accessed from the thread that owns them.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            return _paginator.GanttView.Dispatcher.Invoke(() =>
            {
                // Reports the 1-based number of the page being built, together with PageCount.
                RaisePageRendering(pageNumber + 1);

                ContainerVisual imageContainer = new ContainerVisual();
                ContainerVisual correctionContainer = new ContainerVisual();
                ContainerVisual headerContainer = new ContainerVisual();
                ContainerVisual page = new ContainerVisual();
                DocumentPage documentPage = _paginator.GetPage(pageNumber);
                imageContainer.Children.Add(GetByGanttDispatcher(documentPage.Visual));

                // Clips the chart image to the content area so nothing spills into the margins.
                RectangleGeometry clip = new RectangleGeometry(new Rect(0.0D, 0.0D, _contentSize.Width, _contentSize.Height));

                imageContainer.Clip = clip;
                double footerHeight = 0;

                double headerHeight = 0;

                var pageNumberElement = _showPageNumber ? CreateFooter(pageNumber + _startingPageNumber, out footerHeight) : null;
                var planNameElement = _showHeader ? CreateHeader(out headerHeight) : null;
                correctionContainer.Children.Add(imageContainer);
                // Example: a content height of 900, footer text of 14 and a header of 27 give (900
                // - 14 - 27 - 8 - 4) / 900 = 847/900, about 0.94, scaling only the height. The
                // footer margin and spacing (12 in total) are subtracted whenever either band is
                // shown. With neither band, the image keeps its full height.
                if (!(footerHeight == 0 && headerHeight == 0))
                {
                    var heightCorrection = (_contentSize.Height - footerHeight - headerHeight -
                                             PageFooterMargin.Height - FooterContentYSpace) / _contentSize.Height;
                    correctionContainer.Transform = new ScaleTransform(1, heightCorrection);
                }
                headerContainer.Children.Add(correctionContainer);
                // Moves the scaled image down below the header band. With no header the offset is
                // 0.
                headerContainer.Transform = new TranslateTransform(0, headerHeight);
                page.Children.Add(headerContainer);
                if (_showHeader)
                {
                    page.Children.Add(planNameElement);
                }

                if (_showPageNumber)
                {
                    page.Children.Add(pageNumberElement);
                }
                
                // Offsets the whole page, header and footer included, by the printer margin, so
                // the content area sits inside the full printer page size passed to DocumentPage.
                page.Transform = new TranslateTransform(_printerMargin.Width, _printerMargin.Height);
                return new DocumentPage(page, _printerPageSize, Move(documentPage.BleedBox), Move(documentPage.ContentBox));
            });
        }

        /// <summary>
        /// Returns the same reference after a synchronous round trip through the Gantt dispatcher.
        /// </summary>
        private T GetByGanttDispatcher<T>(T obj)
        {
            return _paginator.GanttView.Dispatcher.Invoke(() => obj);
        }

        /// <summary>
        /// colontitulHeight receives the text height, which GetPage uses to shrink the image. The
        /// label shows pageNumber + 1, so an index of 2 with a starting offset of 10 reads as page
        /// 13 of MaximumPagesCount.
        /// </summary>
        private DrawingVisual CreateFooter(int pageNumber, out double colontitulHeight)
        {
            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                Typeface textTypeface = GetTextTypeFace();
                FormattedText text = new FormattedText(
                    Resources.Page + " " + (pageNumber + 1) + " " + Resources.Of + " " + MaximumPagesCount, 
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, 
                    textTypeface, 
                    FooterTextSize, 
                    TextBrush);

                colontitulHeight = text.Height;
                // Right-aligns the text and places it at the bottom of the content area, 4 units
                // from the right edge and 8 from the bottom.
                Point textPosition = new Point(_contentSize.Width - PageFooterMargin.Width - text.Width, _contentSize.Height - PageFooterMargin.Height - text.Height);
                
                dc.DrawText(text, textPosition);
            }

            return dv;
        }

        private static Typeface GetTextTypeFace()
        {
            return new Typeface(new FontFamily(TextFontFamily), FontStyles.Normal, FontWeights.Normal,
                FontStretches.Normal);
        }

        /// <summary>
        /// Wraps the plan name to at most two lines within the content width less 4 units on each
        /// side. It is centered horizontally, 4 units from the top, inside a gray border 1 unit
        /// thick spanning the width.
        /// </summary>
        private DrawingVisual CreateHeader(out double headerHeight)
        {
            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                Typeface textTypeface = GetTextTypeFace();

                FormattedText text = new FormattedText(
                    _planName, 
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, 
                    textTypeface, 
                    HeaderTextSize,
                    TextBrush)
                {
                    MaxLineCount = HeaderMaxTextLine,
                    MaxTextWidth = _contentSize.Width - HeaderTextBorderMargin.Width * 2
                };

                Point textPosition = new Point((_contentSize.Width - text.WidthIncludingTrailingWhitespace) / 2, PageHeaderMargin.Height);
                // The band height is the text height plus 2 × 4 units, so a one-line title of
                // height 19 gives 27.
                headerHeight = text.Height + HeaderMaxTextLine * HeaderTextBorderMargin.Height;

                // Insets the border by its thickness on the left and right so the pen stays within
                // the content width.
                Rect headerRect = new Rect(new Point(HeaderBorderThickness, 0), new Size(_contentSize.Width - HeaderBorderThickness*2, headerHeight));

                dc.DrawRectangle(Brushes.Transparent, new Pen(HeaderBorderBrush, HeaderBorderThickness), headerRect);
                dc.DrawText(text, textPosition);
            }

            return dv;
        }

        #endregion
    }
}
