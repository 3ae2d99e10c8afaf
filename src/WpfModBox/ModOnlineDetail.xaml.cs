/*
 * Shows the title, author and description of one online mod and keeps it for the download button,
 * which currently only displays the download URL in a message. Clicking the panel returns the host
 * to the online mod list page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfModBox
{
    /// <summary>
    /// ModOnlineDetail.xaml 的交互逻辑
    /// </summary>
    public partial class ModOnlineDetail : UserControl
    {
        public HostView HostView;
        ModNetInfo Mod;
        public ModOnlineDetail()
        {
            InitializeComponent();
            download.OnClick += Download_OnClick;
        }

        private void Download_OnClick(UIElement c)
        {
            WPFCustomMessageBox.MessageBoxEx.Show("下载:" + Mod?.DownloadUrl);
        }

        /// <summary>
        /// A null mod is ignored, so the previous mod and its text stay displayed.
        /// </summary>
        public void UpdateMod(ModNetInfo mod)
        {
            if (mod != null)
            {
                Mod = mod;
                this.title.Text = mod.Title;
                this.author.Text = mod.Author;
                this.desc.Text = mod.Desc;
            }
        }

        private void WrapPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HostView  != null)
            {
                HostView.OnPageChanged(PageIndex.ModOnline ,null);
            }
        }
    }
}
