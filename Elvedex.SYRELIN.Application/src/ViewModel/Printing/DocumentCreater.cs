/*
 * Renders a WPF visual into printable XPS using two temporary files. SaveOnePageDocument
 * serializes the whole visual as one page. ConvertToMultiplePageDocument must run after it: it
 * reopens that file, gives its paginator the visual's measured size, and hands it to a
 * PageSplittingPaginator that writes a second XPS file, relaying each page's progress through
 * PageRendering. The visual's DesiredSize is read once in the constructor, so the visual should
 * already be measured when this object is built. Dispose deletes whichever temporary files were
 * created.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Ru.SYRELIN.Localization.Properties;
using Elvedex.SYRELIN.Application.Helpers;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    public class DocumentCreater
    {
        #region Fields

        /// <summary>
        /// Set by SaveOnePageDocument. ConvertToMultiplePageDocument refuses to run until this
        /// names an existing file.
        /// </summary>
        private string _onePageDocumentPath;
        private string _multiplePagedDocumentPath;
        private readonly Visual _sourceVisual;
        private readonly Size _pageSize;
        private readonly Size _pageMargin;
        private readonly Size _sourceVisualSize;
        private readonly bool _showPageNumber;
        private readonly bool _showHeader;
        private readonly string _planName;

        #endregion

        #region Constructors

        public DocumentCreater(Visual visual, Size pageSize, Size pageMargin, bool showHeader, bool showPageNumber,
            string planName)
        {
            _sourceVisual = visual;
            // Captured once here and used later as the page size of the single-page document, so
            // later layout changes to the visual are not picked up.
            _sourceVisualSize = (_sourceVisual as FrameworkElement).DesiredSize;
            _pageSize = pageSize;
            _pageMargin = pageMargin;
            _showPageNumber = showPageNumber;
            _showHeader = showHeader;
            _planName = planName;
        }

        #endregion

        #region Events

        public event Action<PageRenderingEventArgs> PageRendering;

        #endregion

        #region Methods

        public void SaveOnePageDocument()
        {
            // GetTempFileName creates an empty file with a unique name, and SaveVisualToFile then
            // overwrites it through FileMode.Create.
            _onePageDocumentPath = Path.GetTempFileName();
            SaveVisualToFile(_sourceVisual, _onePageDocumentPath);
        }

        public string ConvertToMultiplePageDocument()
        {
            // Enforces the call order: SaveOnePageDocument must have produced the source file
            // first.
            if (string.IsNullOrEmpty(_onePageDocumentPath) || !File.Exists(_onePageDocumentPath))
            {
                throw new InvalidOperationException(Resources.InvalidOperationExceptionMultiPage);
            }

            _multiplePagedDocumentPath = Path.GetTempFileName();

            using (var package = Package.Open(_multiplePagedDocumentPath, FileMode.Create))
            {
                // Registering the package in PackageStore under its file URI lets the XPS
                // serialization find it; it is unregistered once writing is done.
                PackageStore.AddPackage(new Uri(_multiplePagedDocumentPath), package);

                using (var doc = new XpsDocument(package, CompressionOption.SuperFast))
                {
                    using (var sourceDoc = new XpsDocument(_onePageDocumentPath, FileAccess.Read, CompressionOption.SuperFast))
                    {
                        DocumentPaginator wholeDocumentPaginator = sourceDoc.GetFixedDocumentSequence().DocumentPaginator;
                        // Gives the source paginator the visual's measured size from construction
                        // before it is wrapped for splitting.
                        wholeDocumentPaginator.PageSize = _sourceVisualSize;
                        PageSplittingPaginator paginator = new PageSplittingPaginator(wholeDocumentPaginator, _pageSize, _pageMargin, _showHeader, _showPageNumber, _planName);
                        // Subscribed only while SaveAsXaml requests the pages, so only this
                        // conversion's progress reaches this object's PageRendering subscribers.
                        paginator.PageRendering += RaisePageRendering;
                        XpsSerializationManager rsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                        rsm.SaveAsXaml(paginator);
                        paginator.PageRendering -= RaisePageRendering;
                    }
                }

                PackageStore.RemovePackage(new Uri(_multiplePagedDocumentPath));
            }

            return _multiplePagedDocumentPath;
        }

        private void RaisePageRendering(PageRenderingEventArgs obj)
        {
            if (PageRendering != null)
            {
                PageRendering.Invoke(obj);
            }
        }

        /// <summary>
        /// Either path may still be null if its step never ran, and DeleteFileIfExist skips such
        /// paths.
        /// </summary>
        public void Dispose()
        {
            DeleteFileIfExist(_onePageDocumentPath);
            DeleteFileIfExist(_multiplePagedDocumentPath);
        }

        /// <summary>
        /// Empty paths and absent files are ignored, and a failed delete is logged under
        /// PrintingLog instead of being thrown to the caller.
        /// </summary>
        private void DeleteFileIfExist(string fileName)
        {
            if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
            {
                try
                {
                    File.Delete(fileName);
                }
                catch (Exception ex)
                {
                    Helper.Log($"Не удалось удалить временный файл после печати, причина: {ex.Message}", "PrintingLog");
                }
            }
        }

        /// <summary>
        /// Returns an empty FixedDocument, which has zero pages, when the path is empty or the file
        /// is absent. Otherwise returns the file's fixed document sequence.
        /// </summary>
        public static IDocumentPaginatorSource GetDocumentSequenceFromFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return new FixedDocument();
            }

            using (var docRead = new XpsDocument(filePath, FileAccess.Read, CompressionOption.SuperFast))
            {
                return docRead.GetFixedDocumentSequence();
            }
        }
        
        /// <summary>
        /// Serializes the visual as a single XPS page into filePath, replacing any existing file.
        /// The package is registered in PackageStore under the file's URI while the XpsDocument
        /// writes, and unregistered afterwards.
        /// </summary>
        public static void SaveVisualToFile(Visual visual, string filePath)
        {
            var uriIn = new Uri(filePath);

            using (var package = Package.Open(filePath, FileMode.Create))
            {
                PackageStore.AddPackage(uriIn, package);
                using (var doc = new XpsDocument(package, CompressionOption.SuperFast, filePath))
                {
                    var rsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                    rsm.SaveAsXaml(visual);
                }
                PackageStore.RemovePackage(uriIn);
            }
        }

        #endregion
    }
}
