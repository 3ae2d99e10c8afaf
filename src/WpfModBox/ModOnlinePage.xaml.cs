/*
 * Fetches the mod list the first time the page becomes visible by downloading XML from the address
 * stored in config.ini and deserializing it into ModNetInfo items. It then sets the pager's page
 * count and draws page 1. ShowPage, which the pager also calls, rebuilds the tiles for one page,
 * and each tile opens its mod's detail page through HostView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Common;

namespace WpfModBox
{
    /// <summary>
    /// The online mod listing, 12 tiles a page. It is loaded once, from the address in config.ini,
    /// when the page is first shown.
    /// </summary>
    public partial class ModOnlinePage : UserControl
    {
        private const int PAGE_SIZE = 12;
        public HostView HostView;
        private List<ModNetInfo> mods = new List<ModNetInfo>();
        private bool loaded;

        public ModOnlinePage()
        {
            InitializeComponent();
            pager.OnPageClick += ShowPage;
            this.IsVisibleChanged += ModOnlinePage_IsVisibleChanged;
        }

        private async void ModOnlinePage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!IsVisible || loaded)
            {
                return;
            }
            // The flag is set before the download, so a visibility change during the await does
            // not start a second load, and a failed load is not tried again.
            loaded = true;
            string url = IniHelper.Read(Constants.KEY_ONLINE_URL, null, "config.ini");
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        mods = XmlSerializeUtil.DeserializeFormString<List<ModNetInfo>>(await client.GetStringAsync(url));
                    }
                }
                catch (Exception ex)
                {
                    // An exception leaves mods as it was, so the page still draws, with no tiles.
                    WPFCustomMessageBox.MessageBoxEx.Show("加载在线MOD失败:" + ex.Message);
                }
            }
            // The count is rounded up: 25 mods give (25 + 11) / 12 = 3 pages, and 0 mods give 0.
            pager.MaxPage = (mods.Count + PAGE_SIZE - 1) / PAGE_SIZE;
            ShowPage(1);
        }

        private void ShowPage(int page)
        {
            list.Children.Clear();
            // For example, page 2 skips 12 mods and takes up to the next 12.
            foreach (ModNetInfo mod in mods.Skip((page - 1) * PAGE_SIZE).Take(PAGE_SIZE))
            {
                ModInfoView view = new ModInfoView();
                view.Text = mod.Title;
                // mod is the loop variable, so each tile captures its own item.
                view.OnClick = v => HostView?.OnPageChanged(PageIndex.ModOnlineDetail, mod);
                list.Children.Add(view);
            }
        }

        private void back_MouseDown(object sender, MouseButtonEventArgs e)
        {
            HostView?.OnPageChanged(PageIndex.Home, null);
        }
    }
}
