/*
 * Drives a print preview for the plan's Gantt chart. Changing the printer, paper size,
 * orientation, print option, header, footer, fit-to-page or date range calls UpdateDocument, which
 * waits one second and then hands the settings to a GanttXpsRenderer running on a
 * StaBackgroundWorker. The renderer's progress events become busy text. The XPS file path it
 * returns is loaded as the preview Document on the gantt's dispatcher. Print merges the choices
 * into the selected queue's print ticket and sends the whole document, or a page subset, to a
 * PrintDialog. Selections are read from and written to application settings as list indices, and
 * GoToPlan or Dispose release the renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Elvedex.SYRELIN.Application.Properties;
using Elvedex.SYRELIN.Application.Tools;
using Elvedex.SYRELIN.Application.View.PlanGantt;
using Elvedex.SYRELIN.Common;
using Elvedex.SYRELIN.Data.Interfaces;
using Elvedex.SYRELIN.WpfTools.Commands;
using Ru.SYRELIN.Localization.Properties;

namespace Elvedex.SYRELIN.Application.ViewModel.Printing
{
    public class PrintControlViewModel : BaseViewModel, IDisposable
    {
        private readonly SyrelinGanttControl _gantt;
        private readonly CommandsFactory _commandsFactory = new CommandsFactory();
        private IDocumentPaginatorSource _document;
        private bool _showHeader;
        private bool _showFooter;
        private GanttPrintOption _selectedPrintOption;
        private SyrelinPageOrientation _selectedPageOrientation;
        private readonly string _planName;
        /// <summary>
        /// Each UpdateDocument disposes the previous timer, so several changes inside the
        /// one-second delay lead to a single render start.
        /// </summary>
        private Timer _timer;
        private PrintQueue _selectedPrintQueue;
        private readonly PlanViewModel _mainViewModel;
        private bool _isFitToOnePage;
        private int? _copyCount;

        /// <summary>
        /// Read through the main view model on every access rather than stored.
        /// </summary>
        private IProgressBar _progressBar { get { return _mainViewModel.ProgressBar; } }

        private bool _isGoBackEnable;

        /// <summary>
        /// Imageable area for the current queue, paper size and orientation; UpdatePrintableArea
        /// sets it, and CreateDocumentAsync reads it for page size and margins.
        /// </summary>
        private PageImageableArea _printArea;

        private List<PaperSize> _pageMediaSizes;

        private PaperSize _selectedPageMediaSize;

        /// <summary>
        /// Created fresh for each render by CreateDocumentAsync; it is detached and disposed when
        /// it completes or is stopped.
        /// </summary>
        private StaBackgroundWorker _worker;

        private bool _isBusy;

        private string _busyContent;
        private bool _isPrintAvailable = true;

        /// <summary>
        /// URI of the XPS package currently shown; it is removed from PackageStore before a new
        /// document replaces it or the view is left.
        /// </summary>
        private Uri _currentDocument;

        private GanttXpsRenderer _render;

        /// <summary>
        /// Order matters here: queues must be listed before InitializeSettings picks one by index,
        /// and picking a queue loads PageMediaSizes, which the paper size choice then indexes. No
        /// preview is built yet; UpdateDocumentFirstTime starts it.
        /// </summary>
        public PrintControlViewModel(PlanViewModel mainViewModel)
        {
            _mainViewModel = mainViewModel;
            _gantt = mainViewModel.GC;
            // Deselect the activity because we don't want selected element while printing
            _gantt.SelectedActivity = null;

            _planName = mainViewModel.PlanInfo.PlanName;
            InitializePrintQueue();

            GanttPrintOptions = GanttPrintOption.GetAvailableOptions().ToList();

            PageOrientations = SyrelinPageOrientation.GetAvailableOptions().ToList();

            PrintCommand = _commandsFactory.CreateRelayCommand(param => OnPrintCommandExecute(), param => IsPrintAvailable);

            GoToPlanCommand = _commandsFactory.CreateRelayCommand(param => ExecuteGoToPlanCommand());

            PrinterSettingsCommand = _commandsFactory.CreateRelayCommand(param => OnPrinterSettingsCommand(), param => IsPrintAvailable);

            // Set before InitializeSettings, which does not restore a copy count.
            CopyCount = 1;
            InitializeSettings();
            PrepareGanttForPrinting();
        }

        private void PrepareGanttForPrinting()
        {
            // The splitting and merging events feed ReportProgress; both handlers are detached
            // again in GoToPlan and Dispose.
            _render = new GanttXpsRenderer(_gantt, _planName, _gantt.DataContext);
            _render.XpsMerging += OnRenderXpsMerging;
            _render.XpsSplitting += OnRenderXpsSplitting;
        }

        private void OnRenderXpsSplitting(object sender, PageRenderingEventArgs e)
        {
            string format = Resources.PageForming;
            ReportProgress(e, format);
        }

        private void OnRenderXpsMerging(object sender, PageRenderingEventArgs e)
        {
            string format = Resources.PreviewPreparation;
            ReportProgress(e, format);
        }

        void ReportProgress(PageRenderingEventArgs e, string format)
        {
            // Events that arrive while no worker has been created are dropped.
            if (_worker == null)
                return;
            // For example, page 3 of 12 gives 300 / 12 = 25 percent. A total of zero reports 100
            // instead of dividing by zero. The format receives current page, total and percent as
            // arguments 0, 1 and 2.
            int progress = e.TotalPageNumber == 0 ? 100 : ((e.CurrentPageNumber * 100) / e.TotalPageNumber);
            string msg = string.Format(format, e.CurrentPageNumber, e.TotalPageNumber, progress);
            _worker.ReportProgress(progress, msg);
        }

        public Action Closed { get; set; }

        public IDocumentPaginatorSource Document
        {
            get { return _document; }
            set
            {
                if (value == _document)
                    return;
                _document = value;
                OnPropertyChanged(nameof(Document));
            }
        }

        public bool IsGoBackEnable
        {
            get { return _isGoBackEnable; }
            set
            {
                if (_isGoBackEnable == value)
                    return;
                _isGoBackEnable = value;
                OnPropertyChanged(nameof(IsGoBackEnable));
            }
        }

        public IList<PrintQueue> PrintQueueCollection { get; set; }

        public IList<GanttPrintOption> GanttPrintOptions { get; set; }

        public IList<SyrelinPageOrientation> PageOrientations { get; set; }

        public List<PaperSize> PageMediaSizes { get { return _pageMediaSizes; } }

        public PrintQueue SelectedPrintQueue
        {
            get { return _selectedPrintQueue; }
            set
            {
                if (_selectedPrintQueue == value)
                    return;
                _selectedPrintQueue = value;
                // Loading the queue's paper sizes here lets InitializeSettings pick a stored paper
                // size afterwards; the selected size itself is not changed.
                UpdatePageMediaSizes();
                OnPropertyChanged(nameof(SelectedPrintQueue));
            }
        }

        public SyrelinPageOrientation SelectedPageOrientation
        {
            get { return _selectedPageOrientation; }
            set
            {
                if (_selectedPageOrientation == value)
                    return;
                _selectedPageOrientation = value;
                // The printable area is recomputed before the rebuild, so the renderer gets page
                // size and margins for the new orientation.
                UpdatePrintableArea();
                UpdateDocument();
                OnPropertyChanged(nameof(SelectedPageOrientation));
            }
        }

        public GanttPrintOption SelectedGanttOption
        {
            get { return _selectedPrintOption; }
            set
            {
                if (_selectedPrintOption == value)
                    return;
                _selectedPrintOption = value;
                UpdateDocument();
                OnPropertyChanged(nameof(SelectedGanttOption));
            }
        }

        public PaperSize SelectedPageMediaSize
        {
            get { return _selectedPageMediaSize; }
            set
            {
                if (_selectedPageMediaSize == value)
                    return;
                _selectedPageMediaSize = value;
                UpdatePrintableArea();
                UpdateDocument();
                OnPropertyChanged(nameof(SelectedPageMediaSize));
            }
        }

        public bool IsFitToOnePage
        {
            get { return _isFitToOnePage; }
            set
            {
                if (_isFitToOnePage == value)
                    return;
                _isFitToOnePage = value;
                UpdateDocument();
            }
        }

        public int? CopyCount
        {
            get { return _copyCount; }
            set
            {
                if (_copyCount == value)
                    return;
                _copyCount = value;
                OnPropertyChanged(nameof(CopyCount));
            }
        }

        /// <summary>
        /// Gets or sets the page range to print.
        /// </summary>
        /// <value>
        /// the page indices to print.
        /// </value>
        public List<int> PageRange { get; set; }

        private bool IsValidPageRange
        {
            // Checked only in Print. It reads Document.DocumentPaginator, so a preview must be
            // loaded whenever PageRange is non-empty.
            get { return PageRange != null && PageRange.Count > 0 && PageRange.Any(pageIndex => pageIndex <= Document.DocumentPaginator.PageCount); }
        }

        public DateTime ChartStartTime
        {
            get { return _gantt.VisibleRange.Start; }
            set
            {
                // A start later than the shown end is clamped to it; with the end on the 10th,
                // setting the start to the 12th leaves both on the 10th.
                if (ChartEndTime < value)
                    value = ChartEndTime;
                _gantt.VisibleRange.Start = value;
                OnPropertyChanged(nameof(ChartStartTime));
                // because range can be changed if other range is invalid
                OnPropertyChanged(nameof(ChartEndTime));
                // Cached Gantt rendering no longer matches the new range, so it is dropped before
                // the rebuild.
                InvalidateGanttCache();
                UpdateDocument();
            }
        }

        public DateTime ChartEndTime
        {
            // The shown end is one day before the stored VisibleRange.End and the setter adds that
            // day back, so setting the 10th stores the 11th and reads back as the 10th.
            get { return _gantt.VisibleRange.End.AddDays(-1); }
            set
            {
                if (ChartEndTime == value)
                    return;
                // An end before the start is raised to the start.
                if (value < ChartStartTime)
                    value = ChartStartTime;
                _gantt.VisibleRange.End = value.AddDays(1);
                // because range can be changed if other range is invalid
                OnPropertyChanged(nameof(ChartStartTime));
                OnPropertyChanged(nameof(ChartEndTime));
                InvalidateGanttCache();
                UpdateDocument();
            }
        }

        private void InvalidateGanttCache()
        {
            _render?.InvalidateGanttCache();
        }

        public bool ShowHeader
        {
            get { return _showHeader; }
            set
            {
                if (_showHeader == value)
                    return;
                _showHeader = value;
                UpdateDocument();
                OnPropertyChanged(nameof(ShowHeader));
            }
        }

        public bool ShowFooter
        {
            get { return _showFooter; }
            set
            {
                if (_showFooter == value)
                    return;
                _showFooter = value;
                UpdateDocument();
                OnPropertyChanged(nameof(ShowFooter));
            }
        }

        public RelayCommand UpdateCommand { get; set; }

        public RelayCommand PrintCommand { get; set; }

        public RelayCommand PrinterSettingsCommand { get; set; }
        public RelayCommand GoToPlanCommand { get; set; }

        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
              
                // There is no equality check, so every assignment shows or hides the main view's
                // progress bar again and raises a notification.
                _isBusy = value;
                if (_isBusy)
                {
                   
                    _progressBar?.ShowProgressBar(null);
                    

                }
                else
                    _progressBar?.HideProgressBar();
                   
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                if (_busyContent == value)
                    return;
                _busyContent = value;
                OnPropertyChanged(nameof(BusyContent));
            }
        }

        private void InitBackgroundWorker()
        {
            _worker = new StaBackgroundWorker();
            _worker.DoWork += OnBackGroundWorkerDoWork;
            _worker.RunWorkerCompleted += OnBackGroundWorkerRunCompleted;
            _worker.ProgressChanged += OnBackGroundWorkerProgressChanged;
            _worker.WorkerReportsProgress = true;
        }

        private void OnBackGroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The text built in ReportProgress arrives as UserState.
            BusyContent = e.UserState as string;
        }

        private void OnBackGroundWorkerRunCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled or failed run leaves Document empty, but the worker is still released
            // and the busy state cleared.
            if (!e.Cancelled && e.Error == null)
            {
                // The worker's result is the XPS file path that GenerateXps returned in
                // OnBackGroundWorkerDoWork.
                var docPath = e.Result as string;
                // GetDocumentSequenceFromFile throws exception because Document created in other STA thread.
                Document = _gantt.Dispatcher.Invoke(() => DocumentCreater.GetDocumentSequenceFromFile(docPath));
                // Remembered so the package can be removed from PackageStore on the next rebuild
                // or when leaving.
                _currentDocument = new Uri(docPath);
            }
            DisposeBackgroundWorker();
            IsBusy = false;
        }

        private async Task OnBackGroundWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = await _render.GenerateXps();
        }

        private void DisposeBackgroundWorker()
        {
            // Handlers are detached before disposal so a finished or stopped worker no longer
            // calls into this view model.
            _worker.DoWork -= OnBackGroundWorkerDoWork;
            _worker.RunWorkerCompleted -= OnBackGroundWorkerRunCompleted;
            _worker.ProgressChanged -= OnBackGroundWorkerProgressChanged;
            _worker.Dispose();
        }


        /// <summary>
        /// The constructor sets selections through fields and builds no preview; this computes the
        /// printable area once and starts the first render.
        /// </summary>
        public void UpdateDocumentFirstTime()
        {
            UpdatePrintableArea();
            UpdateDocument();
        }


        public void UpdateDocument()
        {
            // Without a paper size there is no printable area to render into, so nothing is
            // started.
            if (SelectedPageMediaSize == null)
                return;
            // The old document is detached and its package removed before the running render is
            // aborted, so the preview stays blank while the new one is prepared.
            Document = null; // clear previous document
            if (_currentDocument != null)
                PackageStore.RemovePackage(_currentDocument);
            // Cancel all prepare operations.
            AbortBackgroundThreads();
            IsBusy = true;
            BusyContent = Resources.DocumentPreparation1;
            IsGoBackEnable = false;

            _timer?.Dispose();
            // A one-shot timer, because the period is Timeout.Infinite. Its callback runs on a
            // thread-pool thread, so the render is started on the gantt's dispatcher, where the
            // worker then reports its progress and completion.
            _timer = new Timer(s =>
            {
                //  because Settings.UserSettingsPath access to the file "user.config" that is locked when print called
                IsGoBackEnable = true;
                _gantt.Dispatcher.BeginInvoke(new Action(CreateDocumentAsync));
            }, null, 1000, Timeout.Infinite);
        }

        private void AbortBackgroundThreads()
        {
            StopBackgroundWorker();
        }

        private void StopBackgroundWorker()
        {
            // Only a running worker is aborted; a finished one was already released in
            // OnBackGroundWorkerRunCompleted.
            if (_worker == null || !_worker.IsBusy) return;
            _worker.Abort();
            DisposeBackgroundWorker();
        }

        void CreateDocumentAsync()
        {
            // A new worker is needed per run because the previous one was disposed when it
            // finished or was stopped.
            InitBackgroundWorker();
            // The renderer is null after GoToPlan, so a render cannot be started once the view has
            // been left.
            if (_render == null) throw new ApplicationException("Render is not created");

            _render.PrintOption = _selectedPrintOption;
            // Page size is the imageable extent and the margin is its origin offset, both taken
            // from the last UpdatePrintableArea call.
            _render.PageSize = new Size(_printArea.ExtentWidth, _printArea.ExtentHeight);
            _render.PageMargin = new Size(_printArea.OriginWidth, _printArea.OriginHeight);
            _render.IncludeHeader = _showHeader;
            _render.IncludePageNumber = _showFooter;
            _render.IsFitOnPage = _isFitToOnePage;
           
            _worker.RunWorkerAsync(_render);
        }

        private void ConfigPrinterTicket()
        {
            // Only copies, orientation and paper size are set; a null copy count becomes one.
            PrintTicket newPrintTicket = new PrintTicket
            {
                CopyCount = CopyCount ?? 1,
                PageOrientation = SelectedPageOrientation.Orientation,
                PageMediaSize = SelectedPageMediaSize.PageMediaSize
            };

            // The queue merges these choices over its current user ticket and validates them; the
            // validated ticket replaces the user ticket, and Commit writes that change to the
            // queue.
            System.Printing.ValidationResult validationResult = SelectedPrintQueue.MergeAndValidatePrintTicket(SelectedPrintQueue.UserPrintTicket, newPrintTicket);
            SelectedPrintQueue.UserPrintTicket = validationResult.ValidatedPrintTicket;
            SelectedPrintQueue.Commit();
        }

        private void ExecuteGoToPlanCommand()
        {
            // Any render in progress is stopped before the view is left.
            AbortBackgroundThreads();
            GoToPlan();
        }

        public void OnPrinterSettingsCommand()
        {
            // The process's main window handle is passed to PrintSetting.GetPrintTicket together
            // with the selected queue.
            IntPtr intPtr = Process.GetCurrentProcess().MainWindowHandle;
            PrintTicket printTicket = SelectedPrintQueue.UserPrintTicket;
            printTicket.CopyCount = CopyCount ?? 1;

            printTicket = PrintSetting.GetPrintTicket(SelectedPrintQueue, intPtr);
            // A null ticket leaves every selection unchanged.
            if (printTicket != null)
                SetDocumentParametrsFromTicket(printTicket);
        }

        private void SetDocumentParametrsFromTicket(PrintTicket ticket)
        {
            SelectedPrintQueue.UserPrintTicket = ticket;
            CopyCount = SelectedPrintQueue.UserPrintTicket.CopyCount;

            PaperSize pz = null;

            if (ticket.PageMediaSize.Width != null && ticket.PageMediaSize.Height != null)
            {
                var height = ticket.PageMediaSize.Height.Value;
                var width = ticket.PageMediaSize.Width.Value;
                // Sizes are matched within 0.01 on both dimensions because the ticket holds
                // doubles; if nothing matches, the current paper size stays.
                pz = PageMediaSizes.FirstOrDefault(size => Math.Abs(size.Width - width) < 0.01 && Math.Abs(size.Height - height) < 0.01);
            }

            var ro = PageOrientations.FirstOrDefault(or => or.Orientation == ticket.PageOrientation);

            // Each assignment goes through a setter that recomputes the printable area and calls
            // UpdateDocument; because of the timer there, the two changes lead to one render.
            if (pz != null)
                SelectedPageMediaSize = pz;

            if (ro != null)
                SelectedPageOrientation = ro;
        }


        private void GoToPlan()
        {
            // Selections are stored while the queue and lists are still in place, before the
            // renderer is released.
            SaveSettings();
            Document = null; // clear previous document
            if (_currentDocument != null)
                PackageStore.RemovePackage(_currentDocument);
            _render.XpsMerging -= OnRenderXpsMerging;
            _render.XpsSplitting -= OnRenderXpsSplitting;
            _render.Dispose();
            // Slow comparing to RemovePackage and RestorePackage.
            // While it works, oper block with another service's files (configured settings)
            var render = _render;
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                render.RemoveTempFiles();
            }), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            _render = null;
            // Lets the owner dismiss the print view; nothing happens if no handler is set.
            Closed?.Invoke();
        }

        private void OnPrintCommandExecute()
        {
            Print();
            // Settings are saved even when printing failed, because Print handles its own errors.
            SaveSettings();
        }

        private void Print()
        {
            try
            {
                var pd = new PrintDialog();

                // The merged ticket is committed to the queue before the dialog is given that
                // queue.
                ConfigPrinterTicket();

                pd.PrintQueue = SelectedPrintQueue;
                // When IsValidPageRange holds, only the pages in PageRange are sent through
                // SpecificPagePrintPaginator; otherwise the whole document is printed.
                var pvPaginator = IsValidPageRange ? new SpecificPagePrintPaginator(Document.DocumentPaginator, PageRange) : Document.DocumentPaginator;
                pd.PrintDocument(pvPaginator, _planName);

            }
            catch (Exception ex)
            {
                // Any failure, including a missing queue or document, is shown as a warning
                // instead of propagating.
                MessageBox.Show(Resources.SendDocToPrintFailed + Environment.NewLine + ex.Message,
                    Resources.Warning, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }



       

        #region Private

        private void UpdatePrintableArea()
        {
            if (SelectedPrintQueue == null)
                return;
            // Writes the chosen size and orientation into the queue's user ticket, then asks the
            // queue's capabilities for that ticket to get the imageable area. A paper size and an
            // orientation must already be selected.
            SelectedPrintQueue.UserPrintTicket.PageMediaSize = SelectedPageMediaSize.PageMediaSize;
            SelectedPrintQueue.UserPrintTicket.PageOrientation = SelectedPageOrientation.Orientation;
            _printArea = SelectedPrintQueue.GetPrintCapabilities(SelectedPrintQueue.UserPrintTicket).PageImageableArea;
        }

        private void UpdatePageMediaSizes()
        {
            var pageSizes = PaperSize.ParsePaperSizeXml(SelectedPrintQueue);
            // Sorted by display name; SaveSettings stores indices into this sorted order.
            _pageMediaSizes = pageSizes.OrderBy(x => x.DisplayName).ToList();
            OnPropertyChanged(nameof(PageMediaSizes));
        }

        #endregion
        #region Settings initialization

        public void InitializePrintQueue()
        {
            try
            {
                var printServer = new LocalPrintServer();
                // Both local queues and connections to shared printers are listed.
                PrintQueueCollection = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }).ToList();
            }
            catch (PrintServerException)
            {
                MessageBox.Show(Resources.SendDocToPrintFailed + Environment.NewLine + Resources.RpcServerUnavailable, 
                    Resources.Warning, MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                // Either failure turns off the print and printer-settings commands through
                // IsPrintAvailable and enables going back, so the view can still be left.
                IsPrintAvailable = false;
                IsGoBackEnable = true;
            }
            catch (Exception e)
            {
                ErrorHandler.HandleError(e);
                IsPrintAvailable = false;
                IsGoBackEnable = true;

            }
        }

        public bool IsPrintAvailable
        {
            get => _isPrintAvailable;
            private set
            {
                _isPrintAvailable = value;
                OnPropertyChanged(nameof(IsPrintAvailable));
            }
        }

        public void InitializeSettings()
        {
            // Any exception stops the restoring; choices made before it are kept and the rest stay
            // at their defaults.
            try
            {
                // The queue goes through its setter so PageMediaSizes is loaded before a paper
                // size is picked from it. The other values are set on fields so no render starts
                // during construction.
                SelectedPrintQueue = GetSelectedValue(Properties.Settings.Default.SelectPrinter, PrintQueueCollection);
                _selectedPageMediaSize = GetSelectedValue(Properties.Settings.Default.SelectPaperSize, PageMediaSizes);
                _selectedPageOrientation = GetSelectedValue(Properties.Settings.Default.SelectOrientationIndex, PageOrientations);
                _selectedPrintOption = GetSelectedValue(Properties.Settings.Default.SelectGanttPrintOptionIndex, GanttPrintOptions);
                _showHeader = Properties.Settings.Default.PrintingShowHeader;
                _showFooter = Properties.Settings.Default.PrintingShowFooter;
                _isFitToOnePage = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }


        public void SaveSettings()
        {
            // Without a selected queue, nothing is written.
            if (SelectedPrintQueue == null)
                return;
            // Selections are stored as list positions; an item that is not found gives -1, which
            // GetSelectedValue later maps to the first entry.
            Properties.Settings.Default.SelectPrinter = PrintQueueCollection.IndexOf(SelectedPrintQueue);
            Properties.Settings.Default.SelectGanttPrintOptionIndex = GanttPrintOptions.IndexOf(SelectedGanttOption);
            Properties.Settings.Default.SelectPaperSize = PageMediaSizes.IndexOf(SelectedPageMediaSize);
            Properties.Settings.Default.SelectOrientationIndex = PageOrientations.IndexOf(SelectedPageOrientation);
            Properties.Settings.Default.PrintFitToOnePage = IsFitToOnePage;
            Properties.Settings.Default.PrintingShowFooter = ShowFooter;
            Properties.Settings.Default.PrintingShowHeader = ShowHeader;
        }

        private T GetSelectedValue<T>(int settingsIndex, IList<T> collection)
        {
            // With five entries, index 3 returns the fourth item, while 7 or -1 return the first;
            // a null or empty list gives the type's default.
            if (collection == null || collection.Count == 0)
                return default(T);
            if (settingsIndex >= collection.Count || settingsIndex <= 0)
                return collection[0];
            return collection[settingsIndex];
        }
        #endregion
        public void Dispose()
        {
            // Any render in progress is stopped before the renderer is detached and disposed and
            // the commands are released.
            AbortBackgroundThreads();
            _render.XpsMerging -= OnRenderXpsMerging;
            _render.XpsSplitting -= OnRenderXpsSplitting;
            _render.Dispose();
            _commandsFactory.DisposeCommands();
        }
    }
}
