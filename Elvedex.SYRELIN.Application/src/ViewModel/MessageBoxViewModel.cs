/*
 * Holds the text of a yes/no message box: its title, its message and two button captions that
 * default to Yes and No. It also has a settable Result flag.
 */
namespace Elvedex.SYRELIN.Application.ViewModel
{
    public class MessageBoxViewModel : BaseViewModel
    {
        public MessageBoxViewModel(string message = "", string windowTitle = "", string yesBtn = "Yes", string noBtn = "No")
        {
            WindowTitle = windowTitle;
            Message = message;
            YesTitle = yesBtn;
            NoTitle = noBtn;
        }

        public string WindowTitle { get; set; }
        public string Message { get; set; }
        public string YesTitle { get; set; }
        public string NoTitle { get; set; }

        public bool Result { get; set; }
    }
}
