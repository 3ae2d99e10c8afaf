/*
 * A list row that displays one ModInfo: its enable state, id, name, version and category.
 * Assigning Mod refreshes the row through UpdateUI. IsSelcted switches the row background between
 * a highlighted brush and a dim one. OnCheck fires when the enable checkbox receives a left-button
 * press. OnClick fires on the image after a press followed by a release, using the same
 * press-then-release flag as the info tile.
 */
using MHW.Mod;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfModBox
{
    public partial class ModItemView
    {
        public OnViewClick OnCheck;
        public OnViewClick OnClick;
        private Brush curBg;
        private Brush otherBg;

        private ModInfo _Mod;
        public ModInfo Mod
        {
            get
            {
                return _Mod;
            }
            set
            {
                _Mod = value;
                UpdateUI();
            }
        }
        public int Index { get; set; }
        /// <summary>
        /// The flag stays false until InitializeComponent has created the child controls, so an
        /// early UpdateUI call touches nothing.
        /// </summary>
        private bool Init = false;

        private ModManager modManager;
        public ModItemView(ModManager modManager)
        {
            this.modManager = modManager;
            curBg = new SolidColorBrush(Color.FromArgb(208, 21, 53, 53));
            otherBg = new SolidColorBrush(Color.FromArgb(128, 21, 21, 21));
            InitializeComponent();
            // Run after InitializeComponent so every new row starts with the unselected
            // background.
            IsSelcted = false;
            Init = true;
        }

        public void UpdateUI()
        {
            // Before initialization this returns without touching the controls.
            if (Init)
            {
                this.mod_enable.IsChecked = this.Mod.Enable;
                // Concatenating with an empty string turns the numeric id into text for the label,
                // for example 7 becomes "7".
                this.lb_no.Content = "" + this.Mod.Id;
                this.lb_name.Content = this.Mod.ModuleName;
                this.lb_version.Content = this.Mod.Version;
                this.lb_type.Content = this.Mod.Category;
            }
        }

        private bool choose;
        public bool IsSelcted
        {
            get
            {
                return choose;
            }
            set
            {
                choose = value;
                if (choose)
                {
                    this.Background = curBg;
                }
                else
                {
                    this.Background = otherBg;
                }
            }
        }

        private bool click;
		private bool left;
		private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
			// Records whether the press came from the left button, then arms the click.
			this.left = e.ChangedButton == MouseButton.Left;
			this.click = true;
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {

         }

		private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            // Moving off the image cancels an armed press.
            this.click = false;
        }

        
        private void Chk_enable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (OnCheck != null)
            {
                OnCheck(this);
            }
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (click)
            {
                // The flag is cleared before invoking, so a handler that reenters sees no pending
                // click.
                this.click = false;
                if (OnClick != null)
                {
                    OnClick(this);
                }

            }
        }
    }
}
