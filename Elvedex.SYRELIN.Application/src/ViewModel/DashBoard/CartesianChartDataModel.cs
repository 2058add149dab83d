/*
 * A single time-stamped numeric value, used as one point on a time-based chart.
 */
using System;

namespace Elvedex.SYRELIN.Application.ViewModel.DashBoard
{
    public class CartesianChartDataModel
    {
        public CartesianChartDataModel(DateTime x, double y)
        {
            Time = x;
            Value = y;
        }

        public DateTime Time { get; set; }
        public double Value { get; set; }
    }
}
