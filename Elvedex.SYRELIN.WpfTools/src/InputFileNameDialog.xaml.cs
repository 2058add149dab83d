/*
 * A dialog window that holds a file name and a prompt text as dependency properties, which WPF
 * bindings and styles can target, and preselects the answer text box when its load handler runs.
 */
using System.Windows;
using System.Windows.Controls;



namespace Elvedex.SYRELIN.WpfTools {
    /// <summary>
    /// Interaction logic for InputFileNameDialog.xaml
    /// </summary>
    public partial class InputFileNameDialog : Window {
        public InputFileNameDialog() {
            InitializeComponent();
        }


        /// <summary>
        /// It is registered without metadata, so the default value is null until a caller sets it.
        /// </summary>
        public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(InputFileNameDialog));


        public string FileName {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }


        public static readonly DependencyProperty PromptTextProperty = DependencyProperty.Register("PromptText", typeof(string), typeof(InputFileNameDialog));


        public string PromptText {
            get { return (string)GetValue(PromptTextProperty); }
            set { SetValue(PromptTextProperty, value); }
        }

        private void InputFileNameDialog_OnLoaded(object sender, RoutedEventArgs e) {
            // Selecting all the text lets the user's typing replace any preset name at once.
            textBoxAnswer.SelectAll();
        }

    }



}
