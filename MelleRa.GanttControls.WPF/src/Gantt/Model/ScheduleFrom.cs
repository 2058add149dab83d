namespace MelleRa.Windows.Controls.Gantt.Model
{
    /// <summary>
    /// Where new tasks are placed: from the project start date, or otherwise back from the project
    /// end date.
    /// </summary>
    public enum ScheduleFrom
    {
        StartDate,
        ActivityStart
    }
}
