/*
 * Exposes whether a report's view model currently holds valid settings.
 */
namespace Elvedex.SYRELIN.Reports.BaseReport
{
    public interface IReportViewModel
    {
        bool IsValid { get; }
    }
}
