/*
 * Adapts the Gantt print visuals to the WPF document paginator so that a print dialog or document
 * writer can pull pages one at a time. GetPage forwards each request to
 * GanttPrintVisuals.GetVisual, which lays out pages on demand, so the page count and whether it is
 * final only settle as pages are requested.
 */
using System.Windows.Documents;
using System.Windows;

namespace MelleRa.Windows.Controls.Gantt
{
    public class GanttPrintPaginator : DocumentPaginator
    {
        GanttPrintVisuals ganttVisuals;
        Size pSize;

        /// <summary>
        /// Passes 0 pages across and 0 pages down, so no page-fitting scale is applied to the
        /// output.
        /// </summary>
        public GanttPrintPaginator(GanttBase gantt,
            PrintOptions printOptions,
            Size pageSize) :
            this(gantt, printOptions, pageSize, 0, 0)
        {
            return;
        }

        public GanttPrintPaginator(GanttBase gantt,
            PrintOptions printOptions,
            Size pageSize,
            uint printX,
            uint printY)
        {
            this.PageSize = pageSize;
            ganttVisuals = new GanttPrintVisuals(gantt, printOptions, pageSize, printX, printY);
        }

        #region Overriden Methods which implement DocumentPaginator

        public override DocumentPage GetPage(int pageNumber)
        {
            // Pages come out in the order of calls, because GetVisual advances its own offsets and
            // does not read pageNumber.
            return new DocumentPage(ganttVisuals.GetVisual(pageNumber, PageSize.Width, PageSize.Height));
        }

        public override bool IsPageCountValid
        {
            get { return ganttVisuals.IsLastPagePrinted; }
        }

        public override int PageCount
        {
            // Counts the pages produced so far, so it reaches the total only once IsPageCountValid
            // is true.
            get { return ganttVisuals.CurrentPrintedPage; }
        }

        public override Size PageSize
        {
            get
            {
                return pSize;
            }
            set
            {
                pSize = value;
            }
        }

        public override IDocumentPaginatorSource Source
        {
            get { return null; }
        }

        public override void ComputePageCount()
        {
            base.ComputePageCount();
        }

        protected override void OnGetPageCompleted(GetPageCompletedEventArgs e)
        {
            base.OnGetPageCompleted(e);
        }

        #endregion
    }
}
