namespace MelleRa.Windows.Controls.Gantt
{
    /// <summary>
    /// Where a new dependency comes from, passed to the dependency validator.
    /// </summary>
    public enum NewDependencyAddScenarioType
    {
        None,
        UserGridEdit,
        Type3
    }
}
