/*
 * About page whose back control sends the host to the home page, but only after its owner has set
 * HostView.
 */
using Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace WpfModBox
{
    /// <summary>
    /// AboutPage.xaml 的交互逻辑
    /// </summary>
    public partial class AboutPage : UserControl
    {
        public HostView HostView;
        public AboutPage()
        {
            InitializeComponent();
        }
        private void back_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Without a HostView the click is ignored instead of throwing.
            if (this.HostView != null)
            {
                this.HostView.OnPageChanged(PageIndex.Home, null);
            }
        }

    }
}
