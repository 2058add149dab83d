namespace Elvedex.SYRELIN.Controls
{
    /// <summary>
    /// The window command that ImageBehavior runs when its image is clicked.
    /// </summary>
    public enum OnClickAction
    {
        None,
        Minimize,
        Restore,
        Maximize,
        Close,
        Confirm,
        Cancel
    }
}
