/*
 * Holds one chart point: a text X label paired with a decimal Y value. Setting either one raises a
 * change notification through the expression-based OnPropertyChanged.
 */
using System.Linq.Expressions;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class ChartDataRecordViewModel : BaseViewModel
    {
        /// <summary>
        /// Starts with an empty label and a zero value. Both go through the property setters, so
        /// notifications fire during construction too.
        /// </summary>
        public ChartDataRecordViewModel()
        {
            XValue = "";
            YValue = 0;
        }

        public ChartDataRecordViewModel(string xValue, decimal yValue)
        {
            XValue = xValue;
            YValue = yValue;
        }

        public string XValue
        {
            get => _xValue;
            set
            {
                _xValue = value;
                OnPropertyChanged(() => XValue);
            }
        }

        public decimal YValue
        {
            get => _yValue;
            set
            {
                _yValue = value;
                OnPropertyChanged(() => YValue);
            }
        }

        #region

        private string _xValue;
        private decimal _yValue;

        #endregion
    }
}
