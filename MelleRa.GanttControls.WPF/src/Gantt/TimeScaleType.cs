namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Units of a time scale; the order runs from the finest to the coarsest, and code compares
    /// the values.
    /// </summary>
    public enum TimeScaleType
    {
        Minutes,
        Hours,
        Days,
        Weeks,
        Months,
        Years,
        FiscalYear,
        Custom
    }
}
