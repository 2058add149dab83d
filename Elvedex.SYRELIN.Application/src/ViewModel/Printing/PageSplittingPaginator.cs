/*
 * Splits the first page of a source paginator into a grid of printer sheets, ordered left to right
 * and then top to bottom. The constructor measures the header and footer text once. It takes those
 * heights and twice the margins off the sheet size to get the printable tile, then counts columns
 * and rows from the source page size. GetPage turns a sheet index into a column and row and shifts
 * the source visual so that tile's region sits at the origin. It clips the visual to the tile and
 * draws the optional plan name above it and the page number below it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Режет единственную страницу исходного документа на листы принтера: слева направо, затем
    /// сверху вниз, с заголовком (имя плана) и номером страницы, если они нужны.
    /// </summary>
    public class PageSplittingPaginator : DocumentPaginator
    {
        private const double HeaderTextSize = 16D;
        private const double FooterTextSize = 12D;
        /// <summary>
        /// One typeface serves both measuring in the constructor and drawing in GetPage, so the
        /// reserved heights match the drawn text.
        /// </summary>
        private static readonly Typeface TextTypeface = new Typeface("Arial");

        private readonly DocumentPaginator _source;
        private readonly Size _pageSize;
        private readonly Size _pageMargin;
        private readonly bool _showHeader;
        private readonly bool _showPageNumber;
        private readonly string _planName;
        private readonly double _headerHeight;
        private readonly double _footerHeight;
        private readonly Size _tileSize;
        private readonly int _columns;
        private readonly int _rows;

        public PageSplittingPaginator(DocumentPaginator source, Size pageSize, Size pageMargin, bool showHeader, bool showPageNumber, string planName)
        {
            _source = source;
            _pageSize = pageSize;
            _pageMargin = pageMargin;
            _showHeader = showHeader;
            _showPageNumber = showPageNumber;
            _planName = planName ?? string.Empty;
            // The height is measured on the real plan name; a hidden header reserves 0, and the
            // tile gets that space.
            _headerHeight = showHeader ? CreateText(_planName, HeaderTextSize).Height : 0;
            // The height is measured on Resources.Page alone, while GetPage draws the longer "page
            // N of M" string at the same size on one line.
            _footerHeight = showPageNumber ? CreateText(Resources.Page, FooterTextSize).Height : 0;
            // With an 800-wide sheet and a 40 margin the tile is 720 wide. Math.Max keeps each
            // side at least 1 when the margins and bands exceed the sheet, so the divisions below
            // never divide by zero.
            _tileSize = new Size(Math.Max(1, pageSize.Width - 2 * pageMargin.Width),
                Math.Max(1, pageSize.Height - 2 * pageMargin.Height - _headerHeight - _footerHeight));
            Size whole = source.PageSize;
            // A source 1500 wide over a 720 tile gives ceil(2.08) = 3 columns; a zero-size source
            // still gets one column.
            _columns = Math.Max(1, (int)Math.Ceiling(whole.Width / _tileSize.Width));
            _rows = Math.Max(1, (int)Math.Ceiling(whole.Height / _tileSize.Height));
        }

        public event Action<PageRenderingEventArgs> PageRendering;

        public override bool IsPageCountValid => true;

        /// <summary>
        /// An empty source gives no sheets; otherwise the count depends only on the first page's
        /// size.
        /// </summary>
        public override int PageCount => _source.PageCount == 0 ? 0 : _columns * _rows;

        public override Size PageSize
        {
            get { return _pageSize; }
            set { }
        }

        public override IDocumentPaginatorSource Source => _source.Source;

        public override DocumentPage GetPage(int pageNumber)
        {
            // Raised before the sheet is built, with a 1-based number and the total.
            PageRendering?.Invoke(new PageRenderingEventArgs(pageNumber + 1, PageCount));

            // Row-major: with 3 columns, index 4 gives column 1, row 1.
            int column = pageNumber % _columns;
            int row = pageNumber / _columns;
            var content = new ContainerVisual();
            Visual whole = _source.GetPage(0).Visual;
            // Every sheet shows the same source page; a visual has one parent, so it leaves the
            // previous sheet (already written) first.
            (VisualTreeHelper.GetParent(whole) as ContainerVisual)?.Children.Remove(whole);
            content.Children.Add(whole);
            // For column 1, row 1 with a 720×500 tile the source moves by (-720, -500), bringing
            // that tile's region to the origin.
            content.Transform = new TranslateTransform(-column * _tileSize.Width, -row * _tileSize.Height);

            // The clip is in the tile's own coordinates at the origin; the transform then places
            // the clipped area below the margin and the header band.
            var tile = new ContainerVisual
            {
                Clip = new RectangleGeometry(new Rect(new Point(0, 0), _tileSize)),
                Transform = new TranslateTransform(_pageMargin.Width, _pageMargin.Height + _headerHeight)
            };
            tile.Children.Add(content);

            var page = new ContainerVisual();
            page.Children.Add(tile);
            if (_showHeader || _showPageNumber)
            {
                var texts = new DrawingVisual();
                using (DrawingContext dc = texts.RenderOpen())
                {
                    if (_showHeader)
                    {
                        FormattedText header = CreateText(_planName, HeaderTextSize);
                        // The header is centred over the tile width, with its top at the margin.
                        dc.DrawText(header, new Point(_pageMargin.Width + (_tileSize.Width - header.Width) / 2, _pageMargin.Height));
                    }

                    if (_showPageNumber)
                    {
                        FormattedText footer = CreateText(Resources.Page + " " + (pageNumber + 1) + " " + Resources.Of + " " + PageCount, FooterTextSize);
                        // The footer's right edge meets the tile's right edge, and its top is just
                        // under the tile.
                        dc.DrawText(footer, new Point(_pageMargin.Width + _tileSize.Width - footer.Width,
                            _pageMargin.Height + _headerHeight + _tileSize.Height));
                    }
                }

                page.Children.Add(texts);
            }

            return new DocumentPage(page, _pageSize, new Rect(_pageSize), new Rect(new Point(_pageMargin.Width, _pageMargin.Height), _tileSize));
        }

        private static FormattedText CreateText(string text, double size)
        {
            // Uses the current culture, black text and a pixels-per-DIP of 1.
            return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TextTypeface, size, Brushes.Black, 1.0);
        }
    }
}
