/*
 * Turns a RadGanttView's image export into printable pages for WPF document printing. The
 * constructor and the PageSize setter run InitPages, which asks the view's exporting service for a
 * list of image tiles and works out a scale; GetPage then turns those tiles into pages. At scale 1
 * each tile is one page. In fit-on-page mode, when content is wider than the page, tiles are
 * exported smaller and each page merges an n-by-n grid of them, where n is the scale rounded up.
 * All export and page work runs on the view's dispatcher, and the helpers convert between WPF
 * BitmapSource and GDI+ Bitmap for resizing and merging.
 */
namespace Elvedex.SYRELIN.GanttControl.Tools
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Elvedex.SYRELIN.GanttControl.Extensions;

    using Telerik.Windows.Controls;
    using Telerik.Windows.Controls.GanttView;

    using Brushes = System.Drawing.Brushes;
    using Image = System.Windows.Controls.Image;
    using PixelFormat = System.Drawing.Imaging.PixelFormat;
    using Point = System.Drawing.Point;
    using Rectangle = System.Drawing.Rectangle;
    using Size = System.Windows.Size;

    public class GanttPaginator : DocumentPaginator
    {
        #region Fields

        private IList<ImageInfo> _exportImages;

        private ImageExportSettings _settings;

        private readonly bool _isFitOnPage;

        /// <summary>
        /// Ratio of content width to page width, or exactly 1 when no tiling is needed; GetPage and
        /// PageCount branch on it.
        /// </summary>
        private double _scale;

        private Size _pageSize;

        #endregion

        #region Constructors and Destructors

        public GanttPaginator(RadGanttView ganttView, ImageExportSettings settings, bool isFitOnPage = false)
        {
            GanttView = ganttView;
            _isFitOnPage = isFitOnPage;
            _pageSize = settings.ImageSize;
            _settings = settings;
            InitPages(settings);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs synchronously on the view's dispatcher, since the view and its exporting service
        /// belong to that thread.
        /// </summary>
        private void InitPages(ImageExportSettings settings)
        {
            GanttView.Dispatcher.Invoke(
                new Action(
                    () =>
                        {
                            ImageExportSettings curSettings = settings;
                            // The table and chart widths come from view extension methods plus the
                            // fixed amounts 50 and 15.
                            long tWidth = GanttView.ShowedTable() + GanttView.VisibleTable() + 50;
                            long cWidth = GanttView.ShowedArea() + GanttView.VisibleArea() + 15;
                            _scale = 1;
                            if (_isFitOnPage)
                            {
                                double current = GanttWidth(settings.ExportArea, cWidth, tWidth);
                                // Example: content 2500 wide on a page 1000 wide gives scale 2.5.
                                // Each tile is then exported 2500 / 3 ≈ 833 wide, with its height
                                // scaled to keep the page's aspect ratio, and three by three tiles
                                // share a page. Content no wider than the page keeps scale 1 and
                                // the original settings.
                                _scale = current / settings.ImageSize.Width;
                                double fit = current / Math.Ceiling(_scale);
                                if (_scale <= 1)
                                {
                                    _scale = 1;
                                }
                                else
                                {
                                    curSettings = new ImageExportSettings(
                                        new Size(
                                            fit,
                                            settings.ImageSize.Height * fit / settings.ImageSize.Width),
                                        settings.ShowHeaders,
                                        settings.ExportArea);
                                }
                            }

                            using (IImageExporter exporter = GanttView.ExportingService.BeginExporting(curSettings))
                            {
                                // The tile list is copied out before the exporter is disposed at
                                // the end of the using block.
                                _exportImages = exporter.ImageInfos.ToList();
                            }
                        }));
        }

        /// <summary>
        /// Picks the width that has to fit on the page for the chosen area; any other area value
        /// throws.
        /// </summary>
        private double GanttWidth(GanttArea exportArea, long chartWidth, long tableWidth)
        {
            switch (exportArea)
            {
                case GanttArea.TimeLineArea:
                    return chartWidth;

                case GanttArea.GridViewArea:
                    return tableWidth;

                case GanttArea.AllAreas:
                    return chartWidth + tableWidth;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            return GanttView.Dispatcher.Invoke(
                new Func<DocumentPage>(
                    () =>
                        {
                            // A scale within 0.0001 of 1 counts as unscaled, so page N is simply
                            // tile N.
                            if (Math.Abs(_scale - 1) < 0.0001)
                            {
                                return GetDocumentPage(_exportImages[pageNumber].Export());
                            }

                            int intScale = (int)Math.Ceiling(_scale);
                            var bitmaps = new BitmapSource[intScale, intScale];

                            // Page p takes the tiles starting at p·n², placed row by row; with n =
                            // 3, page 1 takes tiles 9 to 17.
                            int counter = pageNumber * intScale * intScale;
                            for (int i = 0; i < intScale; i++)
                            {
                                for (int j = 0; j < intScale; j++)
                                {
                                    // Cells past the last tile get a filler bitmap of the same
                                    // cell size, so the last page still forms a full grid.
                                    if (counter >= _exportImages.Count)
                                    {
                                        bitmaps[i, j] = WhiteBitmap(
                                            (int)(_pageSize.Width / intScale),
                                            (int)Math.Ceiling(_pageSize.Height / intScale));
                                        continue;
                                    }

                                    BitmapSource export = _exportImages[counter].Export();
                                    // Each tile is shrunk, keeping its aspect ratio, to fit a cell
                                    // one nth of the page wide and one nth tall, rounded up.
                                    bitmaps[i, j] = Resize(
                                        export,
                                        (int)(_pageSize.Width / intScale),
                                        (int)Math.Ceiling(_pageSize.Height / intScale));
                                    counter++;
                                }
                            }

                            BitmapSource resizedBitmap = MergeImages(bitmaps);
                            return GetDocumentPage(resizedBitmap);
                        }));
        }

        /// <summary>
        /// Builds a bitmap of the given cell size to stand in for a missing tile and returns it as
        /// a BitmapSource.
        /// </summary>
        private BitmapSource WhiteBitmap(int pixelWidth, int pixelHeight)
        {
            using (Graphics graph = Graphics.FromImage(new Bitmap(pixelWidth, pixelHeight)))
            {
                graph.FillRectangle(Brushes.White, 0, 0, pixelWidth, pixelHeight);
                return GetBitmapSource(new Bitmap(pixelWidth, pixelHeight, graph));
            }
        }

        /// <summary>
        /// Wraps the bitmap in an Image control sized to the page. Measure, Arrange and
        /// UpdateLayout are called because an element outside any visual tree gets no layout on its
        /// own, and the page's visual would otherwise have no size.
        /// </summary>
        private DocumentPage GetDocumentPage(BitmapSource resizedBitmap)
        {
            var size = new Size(_pageSize.Width, _pageSize.Height);
            var imageControl = new Image { Source = resizedBitmap };
            imageControl.Measure(size);
            imageControl.Arrange(new Rect(size));
            imageControl.UpdateLayout();

            var page = new DocumentPage(imageControl);
            return page;
        }

        /// <summary>
        /// Draws an n-by-n grid onto a white canvas n times the first cell's pixel size. Every cell
        /// is positioned on the first cell's grid, so all cells are taken to share its size. Each
        /// cell is drawn one pixel wider and taller than its slot, so it overlaps its neighbour by
        /// one pixel.
        /// </summary>
        private static BitmapSource MergeImages(BitmapSource[,] images)
        {
            BitmapSource first = images[0, 0];
            int count = images.GetLength(0);
            if (images == null)
            {
                throw new ArgumentNullException("images");
            }

            int bitmapWidth = count * first.PixelWidth;
            int bitmapHeight = count * first.PixelHeight;

            var result = new Bitmap(bitmapWidth, bitmapHeight);

            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(result))
            {
                g.FillRectangle(Brushes.White, 0, 0, bitmapWidth, bitmapHeight);

                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < count; j++)
                    {
                        g.DrawImage(
                            GetBitmap(images[i, j]),
                            j * first.PixelWidth,
                            i * first.PixelHeight,
                            first.PixelWidth + 1,
                            first.PixelHeight + 1);
                    }
                }
            }

            return GetBitmapSource(result);
        }

        #endregion

        #region Public Properties

        public RadGanttView GanttView { get; }

        public override bool IsPageCountValid => true;

        /// <summary>
        /// Example: 20 tiles at scale 2.5 give ceil(20 / 9) = 3 pages, with the last page holding
        /// two tiles; at scale 1 the page count equals the tile count.
        /// </summary>
        public override int PageCount
        {
            get
            {
                if (!(Math.Abs(_scale - 1) < 0.0001))
                {
                    return (int)Math.Ceiling(_exportImages.Count / (Math.Ceiling(_scale) * Math.Ceiling(_scale)));
                }

                return _exportImages.Count;
            }
        }

        public override Size PageSize
        {
            get
            {
                return _settings.ImageSize;
            }

            // Setting a page size rebuilds the export settings, keeping the old header and area
            // choices, and re-exports, which recomputes both the scale and the tiles.
            set
            {
                _pageSize = value;
                _settings = new ImageExportSettings(value, _settings.ShowHeaders, _settings.ExportArea);
                InitPages(_settings);
            }
        }

        public override IDocumentPaginatorSource Source => null;

        #endregion

        #region Methods

        /// <summary>
        /// Keeps the aspect ratio: width is set to newWidth and height follows, unless that height
        /// exceeds maxHeight, in which case height is capped and width follows. Example: 800×600
        /// into width 333 with max height 200 gives height 249, which is too tall, so the result is
        /// 266×200.
        /// </summary>
        private static BitmapSource Resize(BitmapSource image, int newWidth, int maxHeight, bool onlyResizeIfWider = false)
        {
            if (onlyResizeIfWider)
            {
                if (image.Width <= newWidth)
                {
                    newWidth = (int)image.Width;
                }
            }

            int newHeight = (int)(image.Height * newWidth / image.Width);
            if (newHeight > maxHeight)
            {
                // Resize with height instead
                newWidth = (int)(image.Width * maxHeight / image.Height);
                newHeight = maxHeight;
            }

            var resizedBitmap = new Bitmap(newWidth, newHeight);
            const int Rating = 10;
            Bitmap bitmap = GetBitmap(image);
            // The new bitmap's resolution is the source's times Rating, and GetBitmapSource passes
            // that resolution on, so the pixel count is unchanged but the tile's DPI differs from
            // the source's.
            float dpiX = bitmap.HorizontalResolution * Rating;
            float dpiY = bitmap.VerticalResolution * Rating;
            resizedBitmap.SetResolution(dpiX, dpiY);
            using (Graphics graph = Graphics.FromImage(resizedBitmap))
            {
                graph.CompositingMode = CompositingMode.SourceCopy;
                graph.CompositingQuality = CompositingQuality.HighQuality;
                graph.SmoothingMode = SmoothingMode.Default;
                graph.InterpolationMode = InterpolationMode.HighQualityBicubic;
                graph.PixelOffsetMode = PixelOffsetMode.HighQuality;
                graph.CompositingQuality = CompositingQuality.HighQuality;

                graph.DrawImage(bitmap, 0, 0, newWidth, newHeight);
            }

            return GetBitmapSource(resizedBitmap);
        }

        /// <summary>
        /// Copies all pixels (Int32Rect.Empty means the whole source) into a GDI+ bitmap locked as
        /// 32-bit ARGB, sizing the buffer from that bitmap's stride and height.
        /// </summary>
        private static Bitmap GetBitmap(BitmapSource source)
        {
            var bitmap = new Bitmap(source.PixelWidth, source.PixelHeight);
            BitmapData data = bitmap.LockBits(
                new Rectangle(Point.Empty, bitmap.Size),
                ImageLockMode.WriteOnly,
                PixelFormat.Format32bppArgb);
            source.CopyPixels(
                System.Windows.Int32Rect.Empty,
                data.Scan0,
                data.Height * data.Stride,
                data.Stride);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        /// <summary>
        /// Wraps the locked pixel data as a Bgr32 BitmapSource with the bitmap's own resolution.
        /// Bgr32 ignores the alpha byte, so transparency is not carried over.
        /// </summary>
        private static BitmapSource GetBitmapSource(Bitmap bitmap)
        {
            BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                bitmap.PixelFormat);

            BitmapSource resultImage = BitmapSource.Create(
                bitmapData.Width,
                bitmapData.Height,
                bitmap.HorizontalResolution,
                bitmap.VerticalResolution,
                PixelFormats.Bgr32,
                null,
                bitmapData.Scan0,
                bitmapData.Stride * bitmapData.Height,
                bitmapData.Stride);

            bitmap.UnlockBits(bitmapData);

            return resultImage;
        }

        #endregion
    }
}
