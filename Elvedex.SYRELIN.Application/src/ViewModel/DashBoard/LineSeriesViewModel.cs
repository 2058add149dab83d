/*
 * Holds one named line of chart points; a null name becomes "Unknown" and the point collection
 * starts empty.
 */
using Elvedex.Common.Collection;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    public class LineSeriesViewModel
    {
        public LineSeriesViewModel(string lineName)
        {
            LineName = lineName ?? "Unknown";
            Points = new ObservableCollection<CartesianChartDataModel>();
        }
        public string LineName { get; set; }
        public ObservableCollection<CartesianChartDataModel> Points { get; set; }
    }
}
