using System.Windows.Controls;

namespace Elvedex.SYRELIN.Application.Controls.WorkDialogControls
{
    /// <summary>
    /// Chat of a plan, a work or a task: the messages, the line to send one, and the popup with
    /// the participants (bound to the chat view model's Participant).
    /// </summary>
    public partial class TaskChatControl : UserControl
    {
        public TaskChatControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Brings the chat to its shown state: the participants popup opened or closed and the
        /// newest message in view.
        /// </summary>
        public void SetupUi(bool showSettings)
        {
            SettingPopup.IsOpen = showSettings;
            if (MessagesList.Items.Count > 0)
            {
                MessagesList.ScrollIntoView(MessagesList.Items[MessagesList.Items.Count - 1]);
            }
        }
    }
}
