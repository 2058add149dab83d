// Stand-in for Telerik UI for WPF: image export of RadGanttView (Telerik.Windows.Controls.GanttView) as 023's GanttPaginator calls it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Telerik.Windows.Controls.GanttView
{
    public enum GanttArea
    {
        GridViewArea,
        TimeLineArea,
        AllAreas
    }

    public class ImageExportSettings
    {
        public ImageExportSettings(Size imageSize, bool showHeaders, GanttArea exportArea)
        {
            ImageSize = imageSize;
            ShowHeaders = showHeaders;
            ExportArea = exportArea;
        }

        public Size ImageSize { get; }

        public bool ShowHeaders { get; }

        public GanttArea ExportArea { get; }
    }

    /// <summary>
    /// One exported page image.
    /// </summary>
    public class ImageInfo
    {
        private readonly BitmapSource _image;

        public ImageInfo(BitmapSource image)
        {
            _image = image;
        }

        public BitmapSource Export()
        {
            return _image;
        }
    }

    public interface IImageExporter : IDisposable
    {
        IEnumerable<ImageInfo> ImageInfos { get; }
    }

    /// <summary>
    /// Starts an export of the view into page images. The stand-in draws nothing, so its exporter holds no images.
    /// </summary>
    public class ExportingService
    {
        public IImageExporter BeginExporting(ImageExportSettings settings)
        {
            return new ImageExporter();
        }

        private sealed class ImageExporter : IImageExporter
        {
            public IEnumerable<ImageInfo> ImageInfos => Enumerable.Empty<ImageInfo>();

            public void Dispose()
            {
            }
        }
    }
}
