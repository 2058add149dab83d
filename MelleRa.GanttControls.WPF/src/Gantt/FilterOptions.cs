/*
 * Filter settings holding one flag, AlwaysShowSummaryTask, which starts false.
 */
namespace MelleRa.Windows.Controls.Gantt
{
	public class FilterOptions
	{
		public bool AlwaysShowSummaryTask { get; set; }
		public FilterOptions()
		{
			AlwaysShowSummaryTask = false;
		}
	}
}
