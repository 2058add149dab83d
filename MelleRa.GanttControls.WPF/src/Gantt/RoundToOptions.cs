namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Rounding of edited times. The order runs from the finest to the coarsest: ToStringType
    /// compares with Sec, Min and Day to drop the seconds, minutes and hours.
    /// </summary>
    public enum RoundToOptions
    {
        None,
        Auto,
        Sec,
        Minute,
        FifteenMinutes,
        ThirtyMinutes,
        Min,
        Hour,
        HalfDay,
        Day
    }
}
