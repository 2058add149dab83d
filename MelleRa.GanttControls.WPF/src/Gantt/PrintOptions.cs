namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// What a print of the Gantt holds.
    /// </summary>
    public enum PrintOptions
    {
        WYSIWYG,
        Full,
        Full2,
        Chart,
        VisibleChart,
        Grid
    }
}
