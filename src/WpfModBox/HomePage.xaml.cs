/*
 * Serves as the home menu: clicking an item asks the host view to switch pages, with item1 going
 * to ModOnline, item2 to ModManager, item3 to FAQ and item4 to About.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfModBox {
  /// <summary>
  ///   HomePage.xaml 的交互逻辑
  /// </summary>
  public partial class HomePage {
    /// <summary>
    /// The owner assigns this after construction; while it is null, item clicks do nothing.
    /// </summary>
    public HostView HostView;

    public HomePage() {
      InitializeComponent();
      item1.OnClick += Item1_OnClick;
      item2.OnClick += Item2_OnClick;
      item3.OnClick += Item3_OnClick;
      item4.OnClick += Item4_OnClick;
    }

    private void Item4_OnClick(UIElement c) {
      if (this.HostView != null) this.HostView.OnPageChanged(PageIndex.About, null);
    }

    private void Item3_OnClick(UIElement c) {
      if (this.HostView != null) this.HostView.OnPageChanged(PageIndex.FAQ, null);
    }

    private void Item2_OnClick(UIElement c) {
      if (this.HostView != null) this.HostView.OnPageChanged(PageIndex.ModManager, null);
    }

    private void Item1_OnClick(UIElement c) {
      if (this.HostView != null) this.HostView.OnPageChanged(PageIndex.ModOnline, null);
    }
  }
}
