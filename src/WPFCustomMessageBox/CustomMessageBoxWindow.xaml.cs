/*
 * Code-behind for a custom message box window. Properties map straight onto named controls. Each
 * constructor sets the text and lays out the buttons and, where given, the icon. A button click
 * stores the matching MessageBoxResult in Result and closes the window, so callers read Result
 * after it closes. Setting InputText turns the window into a text prompt by swapping the message
 * for an input box.
 */
using System.Drawing;
using System.Windows;

namespace WPFCustomMessageBox {
    /// <summary>
    /// Interaction logic for CustomMessageBoxWindow.xaml
    /// </summary>
    partial class CustomMessageBoxWindow {
        internal string Caption {
            // Gives null when the title has no content.
            get { return TextBlock_Title.Content?.ToString() ?? null; }
            set { TextBlock_Title.Content = value; }
        }

        internal string Message {
            get { return TextBlock_Message.Text; }
            set { TextBlock_Message.Text = value; }
        }
      
        internal string OkButtonText {
            get { return Button_OK.Text; }
            set { Button_OK.Text = value; }
        }

        internal string CancelButtonText {
            get { return Button_Cancel.Text; }
            set { Button_Cancel.Text = value; }
        }

        internal string YesButtonText {
            get { return Button_Yes.Text; }
            set { Button_Yes.Text = value; }
        }

        internal string NoButtonText {
            get { return Button_No.Text; }
            set { Button_No.Text = value; }
        }

        /// <summary>
        /// The setter alone switches modes: it shows the input box and hides the message. Reading
        /// the property never changes visibility.
        /// </summary>
        public string InputText {
            get { return TextBlock_Input.Text; }
            set { 
                TextBlock_Input.Visibility = Visibility.Visible;
                TextBlock_Message.Visibility = Visibility.Hidden;
                TextBlock_Input.Text = value;
            }
        }

        /// <summary>
        /// Stays MessageBoxResult.None unless one of the four buttons is clicked.
        /// </summary>
        public MessageBoxResult Result { get; set; }

        /// <summary>
        /// Each constructor hides the icon unless an image is passed, and shows only OK unless
        /// buttons are passed.
        /// </summary>
        internal CustomMessageBoxWindow(string message) {
            InitializeComponent();
            Message = message;
            Image_MessageBox.Visibility = Visibility.Hidden;
            DisplayButtons(MessageBoxButton.OK);
        }

        internal CustomMessageBoxWindow(string message, string caption) {
            InitializeComponent();
            Message = message;
            Caption = caption;
            Image_MessageBox.Visibility = Visibility.Hidden;
            DisplayButtons(MessageBoxButton.OK);
        }

        internal CustomMessageBoxWindow(string message, string caption, MessageBoxButton button) {
            InitializeComponent();
            Message = message;
            Caption = caption;
            Image_MessageBox.Visibility = Visibility.Hidden;
            DisplayButtons(button);
        }

        internal CustomMessageBoxWindow(string message, string caption, MessageBoxImage image) {
            InitializeComponent();
            Message = message;
            Caption = caption;
            DisplayImage(image);
            DisplayButtons(MessageBoxButton.OK);
        }

        /// <summary>
        /// The image is hidden first, then DisplayImage shows it again with the chosen icon.
        /// </summary>
        internal CustomMessageBoxWindow(string message, string caption, MessageBoxButton button, MessageBoxImage image) {
            InitializeComponent();
            Message = message;
            Caption = caption;
            Image_MessageBox.Visibility = Visibility.Hidden;
            DisplayButtons(button);
            DisplayImage(image);
        }

        /// <summary>
        /// Every case sets all four buttons, so calling it again fully replaces the earlier layout.
        /// Hidden keeps each button's layout space rather than collapsing it. Focus goes to OK or
        /// Yes. MessageBoxButton.OK and any other value fall to the default.
        /// </summary>
        private void DisplayButtons(MessageBoxButton button) {
            switch (button) {
                case MessageBoxButton.OKCancel:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Focus();
                    Button_Cancel.Visibility = Visibility.Visible;
                    Button_Yes.Visibility = Visibility.Hidden;
                    Button_No.Visibility = Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNo:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_OK.Visibility = Visibility.Hidden;
                    Button_Cancel.Visibility = Visibility.Hidden;
                    break;

                case MessageBoxButton.YesNoCancel:
                    Button_Yes.Visibility = Visibility.Visible;
                    Button_Yes.Focus();
                    Button_No.Visibility = Visibility.Visible;
                    Button_Cancel.Visibility = Visibility.Visible;
                    Button_OK.Visibility = Visibility.Hidden;
                    break;

                default:
                    Button_OK.Visibility = Visibility.Visible;
                    Button_OK.Focus();
                    Button_Yes.Visibility = Visibility.Hidden;
                    Button_No.Visibility = Visibility.Hidden;
                    Button_Cancel.Visibility = Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// Warning shares Exclamation's value, so it shows the exclamation icon. None falls to the
        /// default and still shows the information icon, making the image visible either way.
        /// </summary>
        private void DisplayImage(MessageBoxImage image) {
            Icon icon;
            switch (image) {
                case MessageBoxImage.Exclamation:
                    icon = SystemIcons.Exclamation;
                    break;

                case MessageBoxImage.Error://Hand, Stop
                    icon = SystemIcons.Hand;
                    break;

                case MessageBoxImage.Information://Asterisk
                    icon = SystemIcons.Information;
                    break;

                case MessageBoxImage.Question:
                    icon = SystemIcons.Question;
                    break;

                default:
                    icon = SystemIcons.Information;
                    break;
            }
            Image_MessageBox.Source = icon.ToImageSource();
            Image_MessageBox.Visibility = Visibility.Visible;
        }
        
        /// <summary>
        /// The four click handlers differ only in the result they store before closing.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e) {
            Result = MessageBoxResult.OK;
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) {
            Result = MessageBoxResult.Cancel;
            Close();
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e) {
            Result = MessageBoxResult.Yes;
            Close();
        }

        private void Button_No_Click(object sender, RoutedEventArgs e) {
            Result = MessageBoxResult.No;
            Close();
        }
    }
}
