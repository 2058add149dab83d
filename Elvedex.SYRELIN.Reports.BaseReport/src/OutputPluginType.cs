/*
 * Output formats a report can be generated in: Word or Excel.
 */
namespace Elvedex.SYRELIN.Reports.BaseReport
{
    public enum OutputPluginType
    {
        Word,
        Excel
    }
}
