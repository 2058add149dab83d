/*
 * Immutable-by-constructor record of one pie slice: display name, tooltip text and integer value.
 */
namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    public class PieChartDataModel
    {
        public PieChartDataModel(string name, string toolTip, int value)
        {
            Name = name;
            ToolTip = toolTip;
            Value = value;
        }

        public string Name { get; set; }
        public string ToolTip { get; set; }
        public int Value { get; set; }
    }
}
