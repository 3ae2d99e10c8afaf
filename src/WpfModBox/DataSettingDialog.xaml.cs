/*
 * Edits the game install path and save path kept in config.ini under the keys gamepath and
 * savepath. The constructor fills two text boxes from that file, passing paths found by GamePath
 * as the second argument. The browse buttons replace a box's text with a chosen folder. OK creates
 * both folders, writes both values back and closes with a true result, while Cancel closes with
 * false.
 */
using System.Windows;
using Common;
using WPFFolderBrowser;

// ReSharper disable InconsistentNaming

namespace WpfModBox {
  /// <summary>
  ///   DataSettingDialog.xaml 的交互逻辑
  /// </summary>
  public partial class DataSettingDialog {
    public DataSettingDialog() {
      InitializeComponent();
      this.Owner = Application.Current.MainWindow;
      var path = IniHelper.Read("gamepath", GamePath.FindDefaultGamePath(), "config.ini");
      tb_game_path.Text = path;
      path = IniHelper.Read("savepath", GamePath.FindDefaultGameSavePath(false), "config.ini");
      tb_save_path.Text = path;
    }

    private void BtnOk_OnClick(UIElement view) {
      PathEx.mkdirs(tb_game_path.Text);
      PathEx.mkdirs(tb_save_path.Text);
      IniHelper.Write("gamepath", tb_game_path.Text, "config.ini");
      IniHelper.Write("savepath", tb_save_path.Text, "config.ini");
      this.DialogResult = true;
    }

    private void BtnCancel_OnClick(UIElement view) {
      this.DialogResult = false;
    }

    private void BtnSavePath_OnClick(UIElement view) {
      using (var dialog = new WPFFolderBrowserDialog("选择游戏存档目录")) {
        var initPath = tb_save_path.Text;
        if (string.IsNullOrEmpty(initPath)) {
          // The ini value is read again only when the box is empty, and this time true is passed
          // to FindDefaultGameSavePath, where the constructor passes false.
          initPath = IniHelper.Read("savepath", GamePath.FindDefaultGameSavePath(true), "config.ini");
        }
        dialog.InitialDirectory = initPath;
        var result = dialog.ShowDialog();
        // ShowDialog returns a nullable bool, so only an explicit true updates the box; cancelling
        // or closing keeps the previous text.
        if (result == true) {
          tb_save_path.Text = dialog.FileName;
        }
      }
    }

    private void BtnGamePath_OnClick(UIElement view) {
      using (var dialog = new WPFFolderBrowserDialog("选择游戏安装目录")) {
        dialog.InitialDirectory = tb_game_path.Text;
        var result = dialog.ShowDialog();
        if (result == true) {
          tb_game_path.Text = dialog.FileName;
        }
      }
    }
  }
}
