/*
 * Code-behind for the report's WPF view; the constructor loads its XAML-defined content.
 */
#region namespaces
using System.Windows.Controls;
#endregion

namespace Elvedex.SYRELIN.Reports.DateTasks
{
	public partial class ReportView
	{
		#region constructor
		public ReportView()
		{
			InitializeComponent();
		}
		#endregion
	}
}
