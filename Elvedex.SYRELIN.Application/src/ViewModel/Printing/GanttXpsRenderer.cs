/*
 * Builds gantt print-preview XPS files in the system temp folder through an internal renderer and
 * re-raises that renderer's merging and splitting events with this object as sender. Callers set
 * the print properties, then call GenerateXps. A settings string identifies the last built file so
 * it can be reused. Every built file is recorded so RemoveTempFiles can delete it later. Dispose
 * detaches the internal renderer, after which GenerateXps throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Elvedex.SYRELIN.Application.Helpers;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Telerik.Windows.Controls.GanttView;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    /// <summary>
    /// Строит XPS предпросмотра гантта с текущими настройками печати. Каждый построенный файл
    /// запоминается, RemoveTempFiles удаляет их. Файл, построенный с теми же настройками,
    /// используется снова, пока InvalidateGanttCache не скажет, что гантт изменился.
    /// </summary>
    public class GanttXpsRenderer : IDisposable
    {
        private readonly SyrelinGanttControl _gantt;
        private readonly string _planName;
        private readonly object _dataContext;
        private readonly List<string> _tempFiles = new List<string>();
        /// <summary>
        /// Not readonly because Dispose sets it to null, and null marks the object as disposed.
        /// </summary>
        private GanttXpsRendererInternal _internalRenderer = new GanttXpsRendererInternal();
        private string _cachedSettings;
        private string _cachedFile;

        public GanttXpsRenderer(SyrelinGanttControl gantt, string planName, object dataContext)
        {
            _gantt = gantt;
            _planName = planName;
            _dataContext = dataContext;
            _internalRenderer.XpsMerging += OnInternalXpsMerging;
            _internalRenderer.XpsSplitting += OnInternalXpsSplitting;
        }

        public event EventHandler<PageRenderingEventArgs> XpsMerging;

        public event EventHandler<PageRenderingEventArgs> XpsSplitting;

        public GanttPrintOption PrintOption { get; set; }

        public Size PageSize { get; set; }

        public Size PageMargin { get; set; }

        public bool IncludeHeader { get; set; }

        public bool IncludePageNumber { get; set; }

        public bool IsFitOnPage { get; set; }

        /// <summary>
        /// Строит файл XPS и возвращает его путь.
        /// </summary>
        public Task<string> GenerateXps()
        {
            if (_internalRenderer == null)
            {
                throw new ObjectDisposedException(nameof(GanttXpsRenderer));
            }

            // A missing print option means both the work list and the chart are printed.
            GanttArea area = PrintOption?.Area ?? GanttArea.AllAreas;
            // The key covers only the print settings, not the gantt content, so content changes
            // need InvalidateGanttCache. For example, AllAreas, the page size, the margin and the
            // three flags joined with "|".
            string settings = string.Join("|", area, PageSize, PageMargin, IncludeHeader, IncludePageNumber, IsFitOnPage);
            // The existence check rebuilds the file when RemoveTempFiles has already deleted the
            // cached one.
            if (settings == _cachedSettings && File.Exists(_cachedFile))
            {
                return Task.FromResult(_cachedFile);
            }

            // The build runs synchronously, and the returned task is already completed.
            string file = _internalRenderer.GenerateResultingXps(_gantt, Path.GetTempPath(), PageSize, PageSize, PageMargin,
                IncludeHeader, IncludePageNumber, _planName, area, IsFitOnPage);
            // The list is shared with RemoveTempFiles, which locks it too.
            lock (_tempFiles)
            {
                _tempFiles.Add(file);
            }

            // The cache changes only after a successful build, so a throwing build leaves the
            // previous entry intact.
            _cachedSettings = settings;
            _cachedFile = file;
            return Task.FromResult(file);
        }

        /// <summary>
        /// Гантт изменился: следующий запрос строит файл заново.
        /// </summary>
        public void InvalidateGanttCache()
        {
            // The old file stays listed in _tempFiles, so RemoveTempFiles still deletes it.
            _cachedSettings = null;
        }

        private void OnInternalXpsMerging(object sender, PageRenderingEventArgs e)
        {
            XpsMerging?.Invoke(this, e);
        }

        private void OnInternalXpsSplitting(object sender, PageRenderingEventArgs e)
        {
            XpsSplitting?.Invoke(this, e);
        }

        /// <summary>
        /// Удаляет построенные файлы; файл, который ещё занят, остаётся, ошибка пишется в журнал.
        /// </summary>
        public void RemoveTempFiles()
        {
            lock (_tempFiles)
            {
                // The loop works on a snapshot because entries are removed from the list while it
                // runs.
                foreach (string file in _tempFiles.ToArray())
                {
                    try
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }

                        // The path is dropped only after a successful delete, so a locked file is
                        // retried on the next call.
                        _tempFiles.Remove(file);
                    }
                    catch (Exception ex)
                    {
                        Helper.Log("GanttXpsRenderer - " + ex.Message, _planName);
                    }
                }
            }
        }

        /// <summary>
        /// Calling Dispose again does nothing, and it does not delete the temp files.
        /// </summary>
        public void Dispose()
        {
            if (_internalRenderer == null)
            {
                return;
            }

            _internalRenderer.XpsMerging -= OnInternalXpsMerging;
            _internalRenderer.XpsSplitting -= OnInternalXpsSplitting;
            _internalRenderer = null;
        }
    }
}
