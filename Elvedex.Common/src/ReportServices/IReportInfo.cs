/*
 * Contract an operation uses to report a completed count, text or both, and to read or set
 * cancellation.
 */
namespace Elvedex.Common.ReportServices
{
    /// <summary>
    /// Сообщение о состоянии операции
    /// </summary>
    public interface IReportInfo
    {
        bool IsCancel { get; set; }
        bool IsIndeterminate { get; set; }
        void ReportProgress(int completed);
        void ReportProgress(string info);
        void ReportProgress(int completed, string info);
    }
}
