/*
 * Holds a plan name and its chart record collection for binding. Each setter raises a change
 * notification on every assignment, without comparing against the old value.
 */
using Elvedex.Common.Collection;

namespace Elvedex.SYRELIN.Application.ViewModel.TaskDashBoard
{
    public class ChartPlanRecordViewModel : BaseViewModel
    {
       private string _planName;
       private ObservableCollection<ChartDataRecordViewModel> _data;

        public string PlanName
        {
            get { return _planName; }
            set
            {
                _planName = value;
                OnPropertyChanged(() => PlanName);
            }
        }

        /// <summary>
        /// Only assigning a new collection reference raises the Data notification here.
        /// </summary>
        public ObservableCollection<ChartDataRecordViewModel> Data
        {
            get { return _data; }
            set {
                _data = value;
                OnPropertyChanged(() => Data);
            }
        }
    }
}
