/*
 * Contract for a report: a description, a view object, async data preparation, extra data input
 * and output generation.
 */
using System.Threading.Tasks;

namespace Elvedex.SYRELIN.Reports.BaseReport
{
    public interface IReport
    {
        string Description { get; }

        object ReportView { get; }

        void Report(OutputPluginType outputPluginType, string fileName, bool showWhenDone);

        Task PrepareReportData();

        void AddData(params object[] objects);
    }
}
