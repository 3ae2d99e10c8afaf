/*
 * Shows a help page with two tabs, each an ImageButton paired with a panel. Selecting a tab marks
 * its button as hovered, shows its panel on top and collapses the other one. The page starts on
 * the list tab, and clicking the back area asks the host to return to the home page.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WpfModBox {
  /// <summary>
  ///   FAQPage.xaml 的交互逻辑
  /// </summary>
  public partial class FAQPage {
    public HostView HostView;

    public FAQPage() {
      InitializeComponent();
      // Null is passed because the handler ignores its argument; this call makes the list panel
      // the first view shown.
      this.BtnList_OnClick(null);
    }

    private void back_MouseDown(object sender, MouseButtonEventArgs e) {
      if (this.HostView != null) this.HostView.OnPageChanged(PageIndex.Home, null);
    }

    private void BtnVideo_OnClick(UIElement view) {
      this.btnVideo.IsHover = true;
      this.btnList.IsHover = false;
      this.panel1.Visibility = Visibility.Visible;
      Panel.SetZIndex(this.panel1, 1);
      this.panel2.Visibility = Visibility.Collapsed;
      Panel.SetZIndex(this.panel2, -1);
    }

    private void BtnList_OnClick(UIElement view) {
      this.btnVideo.IsHover = false;
      this.btnList.IsHover = true;
      this.panel2.Visibility = Visibility.Visible;
      Panel.SetZIndex(this.panel2, 1);
      this.panel1.Visibility = Visibility.Collapsed;
      Panel.SetZIndex(this.panel1, -1);
    }

    private void Image_MouseDown(object sender, MouseButtonEventArgs e) {
    }
  }
}
