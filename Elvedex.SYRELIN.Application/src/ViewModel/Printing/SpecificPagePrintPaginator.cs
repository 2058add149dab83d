/*
 * Exposes only chosen 1-based pages of an inner paginator, in ascending order without repeats, so
 * GetPage(i) returns the i-th chosen page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Отдаёт на печать только выбранные страницы документа (номера с единицы); номера вне
    /// документа пропускаются.
    /// </summary>
    public class SpecificPagePrintPaginator : DocumentPaginator
    {
        private readonly DocumentPaginator _paginator;
        private readonly List<int> _pageNumbers;

        public SpecificPagePrintPaginator(DocumentPaginator paginator, IEnumerable<int> pageNumbers)
        {
            _paginator = paginator;
            // The inner PageCount is read once, here. With 6 pages, {5, 2, 2, 9} becomes [2, 5].
            _pageNumbers = pageNumbers.Where(number => number >= 1 && number <= paginator.PageCount).Distinct().OrderBy(number => number).ToList();
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            // Converts back to 0-based: with [2, 5], GetPage(1) asks the inner paginator for page
            // 4.
            return _paginator.GetPage(_pageNumbers[pageNumber] - 1);
        }

        public override bool IsPageCountValid => true;

        public override int PageCount => _pageNumbers.Count;

        public override Size PageSize
        {
            get { return _paginator.PageSize; }
            // A size set here goes straight to the inner paginator.
            set { _paginator.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source => _paginator.Source;
    }
}
