/*
 * Defines the progress argument passed with page-rendering events, and a paginator that joins
 * several XPS files into one page sequence. Each file is opened through
 * DocumentCreater.GetDocumentSequenceFromFile and its pages are counted once in the constructor.
 * GetPage then maps a global page index onto the right document.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Because it is Serializable, an instance passed across an AppDomain boundary is copied by
    /// value. The paginators here raise it with a 1-based CurrentPageNumber.
    /// </summary>
    [Serializable]
    public class PageRenderingEventArgs : EventArgs
    {
        public PageRenderingEventArgs(int currentPageNumber, int totalPageNumber)
        {
            TotalPageNumber = totalPageNumber;
            CurrentPageNumber = currentPageNumber;
        }
        public int CurrentPageNumber { get; private set; }
        public int TotalPageNumber { get; private set; }
    }

    public class MultiDocumentPaginator : DocumentPaginator
    {
        private Size _pageSize;
        private readonly int _pageCount;
        private bool _isPageCountValid;

        public event Action<PageRenderingEventArgs> PageRendering;

        private void RaisePageRendering(int currentPageNumber)
        {
            if (PageRendering != null)
            {
                PageRenderingEventArgs eventArgs = new PageRenderingEventArgs(currentPageNumber, PageCount);
                PageRendering.Invoke(eventArgs);
            }
        }

        private List<DocumentPaginator> _paginators = new List<DocumentPaginator>();

        /// <summary>
        /// Documents keep the given order, and an empty or missing path contributes zero pages.
        /// PageSize ends up as the last document's size, and an empty list gives zero pages.
        /// </summary>
        public MultiDocumentPaginator(IEnumerable<string> documents)
        {
            int pageCount = 0;
            foreach (var document in documents)
            {
                var documentPaginator = DocumentCreater.GetDocumentSequenceFromFile(document);
                _paginators.Add(documentPaginator.DocumentPaginator);
                pageCount += documentPaginator.DocumentPaginator.PageCount;
                PageSize = documentPaginator.DocumentPaginator.PageSize;
            }
            _isPageCountValid = true;
            _pageCount = pageCount;
        }

        /// <summary>
        /// Walks the documents, subtracting each one's page count. With documents of 3 and 5 pages,
        /// index 4 skips the first (c becomes 3) and returns page 1 of the second. The event is
        /// raised before the index is checked. An index past the total, or any index when there are
        /// no documents, throws ArgumentException.
        /// </summary>
        public override DocumentPage GetPage(int pageNumber)
        {
            RaisePageRendering(pageNumber + 1);
            if (_paginators.Count == 0)
            {
                throw new ArgumentException(nameof(pageNumber));
            }

            int c = 0;
            foreach (var paginator in _paginators)
            {
                int pn = pageNumber - c;
                if (pn >= 0 && paginator.PageCount > pn)
                {
                    var dp = paginator.GetPage(pn);
                    // Wraps the source page's visual in a new ContainerVisual, keeping the page's
                    // size and boxes.
                    return new DocumentPage(new ContainerVisual { Children = { dp.Visual } }, dp.Size, dp.BleedBox, dp.ContentBox);
                }

                c += paginator.PageCount;
            }

            throw new ArgumentException(nameof(pageNumber));
        }

        public override bool IsPageCountValid
        {
            get { return _isPageCountValid; }
        }

        public override int PageCount
        {
            get { return _pageCount; }
        }

        public override Size PageSize
        {
            get { return _pageSize; }
            set { _pageSize = value; }
        }

        public override IDocumentPaginatorSource Source => null;
    }
}
