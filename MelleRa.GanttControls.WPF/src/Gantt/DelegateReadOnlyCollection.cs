namespace MelleRa.Windows.Controls.Gantt
{
    using System;

    /// <summary>
    /// Pass in a work time schedule delegate function, which creates a load profile using an initial
    /// date of a time period and returns a load profile.
    /// </summary>
    /// <param name="date">Start date as an argument when the delegate function is called.</param>
    /// <returns></returns>
    public delegate TimePeriodCollection WorkTimeScheduleProvider(DateTime date);
}
