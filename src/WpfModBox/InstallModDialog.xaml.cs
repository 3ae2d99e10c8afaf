using System.Windows;
using MHW.Mod;

namespace WpfModBox
{
    /// <summary>
    /// Walks the user through a mod's install steps; closes with true on install, false on cancel.
    /// </summary>
    public partial class InstallModDialog : Window
    {
        public InstallModDialog()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            stepView.OnInstall += view => DialogResult = true;
            stepView.OnCancel += view => DialogResult = false;
        }

        public void Attach(ModManager modManager, ModConfig config, ModInfo info)
        {
            stepView.UpdateModConfig(modManager, config, info);
        }
    }
}
