namespace MelleRa.Windows.Controls.Gantt.ValueConverters
{
    /// <summary>
    /// This is same as as BoolToVisibilityConverter except in reverse. 
    /// i.e. true -> collapsed/hidden,  false->visible
    /// </summary>
    public class ReverseBoolToVisibilityConverter : BoolToVisibilityConverter
    {
        /// <summary>
        /// Only sets Reverse; the hidden or collapsed choice still comes from the parameter or
        /// constructor.
        /// </summary>
        public ReverseBoolToVisibilityConverter()
        {
            Reverse = true;
        }
    }
}
