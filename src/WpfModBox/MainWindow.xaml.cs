/*
 * The constructor sets up the window in order: the UI context for UIThread, the single ModManager,
 * the game path from config.ini, and the window itself as HostView of each page; then it shows
 * Home. OnPageChanged shows one page by collapsing all the others, except for Settings, which
 * opens a modal dialog and reloads the game path when the dialog returns true. The progress panel
 * goes through show, update and hide, and keeps the cancel callback in between.
 */
using System.Windows;
using System.Windows.Threading;
using Common;
using MHW.Mod;

namespace WpfModBox
{
    /// <summary>
    /// Holds the pages, shows one at a time, and owns the one ModManager.
    /// </summary>
    public partial class MainWindow : Window, HostView
    {
        private readonly ModManager modManager;
        private OnViewClick onProgressCancel;

        public MainWindow()
        {
            InitializeComponent();
            // Task callbacks run on this window's thread.
            UIThread.SetContext(new DispatcherSynchronizationContext(Dispatcher));
            modManager = new ModManager();
            // This must follow the creation of modManager, because it sets the path on it.
            LoadGamePath();
            homePage.HostView = this;
            modManagerView.HostView = this;
            modOnlinePage.HostView = this;
            modOnlineDetail.HostView = this;
            faqPage.HostView = this;
            aboutPage.HostView = this;
            OnPageChanged(PageIndex.Home, null);
        }

        private void LoadGamePath()
        {
            // A missing file or key passes null to SetGamePath.
            modManager.SetGamePath(IniHelper.Read(Constants.KEY_GAME_PATH, null, "config.ini"));
        }

        public ModManager GetModManager()
        {
            return modManager;
        }

        public void OnPageChanged(PageIndex page, object data)
        {
            if (page == PageIndex.Settings)
            {
                ShowSettings();
                // Settings returns before any Visibility changes, so the current page stays shown
                // behind the dialog.
                return;
            }
            homePage.Visibility = page == PageIndex.Home ? Visibility.Visible : Visibility.Collapsed;
            modManagerView.Visibility = page == PageIndex.ModManager ? Visibility.Visible : Visibility.Collapsed;
            modOnlinePage.Visibility = page == PageIndex.ModOnline ? Visibility.Visible : Visibility.Collapsed;
            if (page == PageIndex.ModOnlineDetail)
            {
                // The detail page is filled before it becomes visible. Data that is not a
                // ModNetInfo reaches it as null.
                modOnlineDetail.UpdateMod(data as ModNetInfo);
            }
            modOnlineDetail.Visibility = page == PageIndex.ModOnlineDetail ? Visibility.Visible : Visibility.Collapsed;
            faqPage.Visibility = page == PageIndex.FAQ ? Visibility.Visible : Visibility.Collapsed;
            aboutPage.Visibility = page == PageIndex.About ? Visibility.Visible : Visibility.Collapsed;
        }

        private void ShowSettings()
        {
            DataSettingDialog dialog = new DataSettingDialog();
            if (dialog.ShowDialog() == true)
            {
                LoadGamePath();
            }
        }

        private void BtnSettings_OnClick(UIElement view)
        {
            ShowSettings();
        }

        public void ShowProgressDialog(string title, string message, OnViewClick onCancel)
        {
            progressTitle.Text = title;
            progressMessage.Text = message;
            progressBar.Value = 0;
            onProgressCancel = onCancel;
            progressPanel.Visibility = Visibility.Visible;
        }

        public void UpdateProgress(int progress, int all, string message)
        {
            // A total of 0 or less becomes 1, so the bar never has a zero maximum; progress 0 of 0
            // shows an empty bar.
            progressBar.Maximum = all > 0 ? all : 1;
            progressBar.Value = progress;
            // An empty message keeps the previous text.
            if (!string.IsNullOrEmpty(message))
            {
                progressMessage.Text = message;
            }
        }

        public void HideProgressDialog()
        {
            progressPanel.Visibility = Visibility.Collapsed;
            // With the callback dropped, a later cancel click does nothing.
            onProgressCancel = null;
        }

        private void ProgressCancel_OnClick(UIElement view)
        {
            onProgressCancel?.Invoke(view);
        }
    }
}
