/*
 * Builds a CustomMessageBoxWindow for each kind of box, fills in custom button texts or input
 * text, and hands it to ShowDialog. ShowDialog sets the main window as owner when it can, shows
 * the box modally, and turns a box closed without a button into a fallback result that depends on
 * the button set.
 */
using System.Windows;

namespace WPFCustomMessageBox
{
    /// <summary>
    /// Message boxes on CustomMessageBoxWindow. Each returns the button pressed; a box closed
    /// without a button answers Cancel where it has one, else No, else OK.
    /// </summary>
    public static class MessageBoxEx
    {
        public static MessageBoxResult Show(string message)
        {
            return ShowDialog(new CustomMessageBoxWindow(message), MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button)
        {
            return ShowDialog(new CustomMessageBoxWindow(message, caption, button), button);
        }

        public static MessageBoxResult ShowOKCancel(string message, string caption, string okText, string cancelText)
        {
            var window = new CustomMessageBoxWindow(message, caption, MessageBoxButton.OKCancel);
            // The custom captions only relabel the buttons; the result is still OK or Cancel.
            window.OkButtonText = okText;
            window.CancelButtonText = cancelText;
            return ShowDialog(window, MessageBoxButton.OKCancel);
        }

        public static MessageBoxResult ShowYesNoCancel(string message, string caption, string yesText, string noText, string cancelText)
        {
            var window = new CustomMessageBoxWindow(message, caption, MessageBoxButton.YesNoCancel);
            window.YesButtonText = yesText;
            window.NoButtonText = noText;
            window.CancelButtonText = cancelText;
            return ShowDialog(window, MessageBoxButton.YesNoCancel);
        }

        /// <summary>
        /// Shows an input box filled with text; result is what the user typed.
        /// </summary>
        public static MessageBoxResult Input(string caption, string text, out string result)
        {
            var window = new CustomMessageBoxWindow("", caption, MessageBoxButton.OKCancel);
            window.InputText = text;
            var answer = ShowDialog(window, MessageBoxButton.OKCancel);
            // result is read whichever way the box closed, so after Cancel it still holds whatever
            // was typed.
            result = window.InputText;
            return answer;
        }

        private static MessageBoxResult ShowDialog(CustomMessageBoxWindow window, MessageBoxButton button)
        {
            Window owner = Application.Current?.MainWindow;
            // The IsVisible check keeps out a main window that is not shown, since WPF refuses a
            // window that has never been shown as an owner. The box is never made its own owner.
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
            }
            window.ShowDialog();
            // None means no button set a result. For example, a YesNo box closed this way answers
            // No.
            if (window.Result != MessageBoxResult.None)
            {
                return window.Result;
            }
            switch (button)
            {
                case MessageBoxButton.OKCancel:
                case MessageBoxButton.YesNoCancel:
                    return MessageBoxResult.Cancel;
                case MessageBoxButton.YesNo:
                    return MessageBoxResult.No;
                // OK, and any button set not listed above, falls back to OK.
                default:
                    return MessageBoxResult.OK;
            }
        }
    }
}
