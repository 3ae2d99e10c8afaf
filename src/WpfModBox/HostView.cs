using MHW.Mod;

namespace WpfModBox
{
    public enum PageIndex
    {
        Home,
        ModManager,
        ModOnline,
        ModOnlineDetail,
        FAQ,
        About,
        Settings
    }

    /// <summary>
    /// The window that holds the pages: it hands out the ModManager, shows the progress of tasks
    /// and switches pages.
    /// </summary>
    public interface HostView
    {
        ModManager GetModManager();

        void ShowProgressDialog(string title, string message, OnViewClick onCancel);

        void UpdateProgress(int progress, int all, string message);

        void HideProgressDialog();

        void OnPageChanged(PageIndex page, object data);
    }
}
