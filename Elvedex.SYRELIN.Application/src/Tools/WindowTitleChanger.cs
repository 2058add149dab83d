using System.Diagnostics;
using Elvedex.SYRELIN.CommonInterfaces;

namespace Elvedex.SYRELIN.Application.Tools
{
    /// <summary>
    /// Дописывает к заголовку главного окна добавку (например, имя открытого плана) и
    /// возвращает заголовок, который был при создании.
    /// </summary>
    public class WindowTitleChanger
    {
        private readonly string _startedTitle;

        public WindowTitleChanger()
        {
            _startedTitle = Process.GetCurrentProcess().MainWindowTitle;
        }

        public void AddToWindowTitle(string titleAddition, IWindowTitleSetter windowTitleSetter)
        {
            windowTitleSetter.SetWindowTitle(_startedTitle + titleAddition);
        }

        public void ChangeTitleToStarted(IWindowTitleSetter windowTitleSetter)
        {
            windowTitleSetter.SetWindowTitle(_startedTitle);
        }
    }
}
