/*
 * Writes a paginated Gantt chart into a new XPS file, named with a fresh GUID under tempPath, and
 * returns that path. It builds a GanttRenderedPaginator and, only when that has pages, serializes
 * it on the Gantt control's dispatcher, forwarding each page's progress to XpsMerging subscribers.
 * Deriving from MarshalByRefObject lets callers in another AppDomain use this object through a
 * proxy.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    public class GanttXpsRendererInternal : MarshalByRefObject
    {
        public event EventHandler<PageRenderingEventArgs> XpsSplitting;
        public event EventHandler<PageRenderingEventArgs> XpsMerging;

        private void OnMultiDocumentPaginatorRendering(PageRenderingEventArgs obj)
        {
            if (XpsMerging != null)
            {
                XpsMerging(this, obj);
            }
        }

        public string GenerateResultingXps(SyrelinGanttControl gantt, string tempPath, Size contentSize, Size pageSize, Size pageMargin, bool includeHeader, bool includePageNumber, string planTitle, GanttArea area, bool isFitOnPage)
        {
            var tempFile = Path.Combine(tempPath, Guid.NewGuid().ToString());
            // FileMode.Create creates the file or truncates an existing one. The path is returned
            // even when the paginator had no pages.
            using (var package = Package.Open(tempFile, FileMode.Create))
            {
                try
                {
                    // Registering the package under its file URI lets the XPS serializer resolve
                    // it. The finally block unregisters it even if building or writing fails, and
                    // logs any error from that step with the plan title.
                    PackageStore.AddPackage(new Uri(tempFile), package);

                    using (var xpsDoc = new XpsDocument(package, CompressionOption.SuperFast))
                    {
                        var paginator = new GanttRenderedPaginator(gantt, pageSize, pageMargin, includeHeader, includePageNumber, planTitle, area, isFitOnPage);

                        if (paginator.PageCount > 0)
                        {
                            paginator.PageRendering += OnMultiDocumentPaginatorRendering;
                            // SaveAsXaml requests every page, and those pages use the Gantt
                            // control's visuals, so serialization runs on its dispatcher thread.
                            gantt.Dispatcher.Invoke(() =>
                            {
                                XpsSerializationManager rsm = new XpsSerializationManager(new XpsPackagingPolicy(xpsDoc), false);
                                rsm.SaveAsXaml(paginator);
                            });
                            paginator.PageRendering -= OnMultiDocumentPaginatorRendering;
                        }
                    }
                }
                finally
                {
                    try
                    {
                        PackageStore.RemovePackage(new Uri(tempFile));
                    }
                    catch (Exception ex)
                    {
                        Helper.Log("GanttXpsRendererInternal - " + ex.Message, planTitle);
                    }
                }
            }
            return tempFile;
        }
    }
}
