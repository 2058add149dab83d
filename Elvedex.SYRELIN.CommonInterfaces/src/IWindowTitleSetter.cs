/*
 * Lets code change the window title without depending on the window itself.
 */
namespace Elvedex.SYRELIN.CommonInterfaces
{
    public interface IWindowTitleSetter
    {
        void SetWindowTitle(string title);
    }
}
