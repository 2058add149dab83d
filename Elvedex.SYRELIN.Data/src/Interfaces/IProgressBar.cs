/*
 * Shows a progress indicator with an optional caption, then hides it.
 */
namespace Elvedex.SYRELIN.Data.Interfaces
{
    public interface IProgressBar
    {
        void ShowProgressBar(string caption = null);
        void HideProgressBar();
    }
}
