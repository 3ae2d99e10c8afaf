/*
 * Sets the PathEx root to the program's base folder on startup, and turns any unhandled exception
 * on the UI thread into a message box followed by shutdown.
 */
using System;
using System.Windows;
using Common;

namespace WpfModBox
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public const string VERSION = "1.20";
        public App()
        {
            // Runs in the constructor, before any window is created.
            PathEx.SetRoot(AppDomain.CurrentDomain.BaseDirectory);
            Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
        }

        private void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled stops WPF's default crash, so the message is shown and
            // the app then shuts down in order.
            e.Handled = true;
            MessageBox.Show("当前应用程序遇到一些问题，操作已经终止", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            Application.Current.Shutdown();
        }
    }
}
