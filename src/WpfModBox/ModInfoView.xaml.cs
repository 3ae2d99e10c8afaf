/*
 * A clickable tile that shows a title and an icon and raises OnClick, passing itself, when a mouse
 * press is followed by a left-button release while the pointer is still over it. The click flag
 * links the handlers: a press sets it, and leaving the control or releasing the button clears it,
 * so dragging off the tile cancels the click. Hovering swaps the button background between two
 * brushes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfModBox
{
    public partial class ModInfoView
    {
        public OnViewClick OnClick;
        private Brush normalColor;
        private Brush hoverColor;
        public ModInfoView()
        {
            // The brushes are built before InitializeComponent, but btn exists only after it runs,
            // so the initial background is assigned afterwards.
            normalColor = new SolidColorBrush(Color.FromArgb(76, 112, 102, 82));
            hoverColor = new SolidColorBrush(Color.FromArgb(76, 32, 86, 223));
            InitializeComponent();
            this.btn.Background = normalColor;
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("标题")]
        [System.ComponentModel.Category("自定义")]
        public string Text
        {
            set { title.Text = value; }
            get { return title.Text; }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("图标")]
        [System.ComponentModel.Category("自定义")]
        public ImageSource Source
        {
            get { return icon.Source; }
            set { icon.Source = value; }
        }
        private bool click;
        /// <summary>
        /// Any mouse button arms the click, not only the left one.
        /// </summary>
        private void Button_MouseDown(object sender, MouseButtonEventArgs e)
        {
            click = true;
        }

        private void Button_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The flag is cleared whether or not the callback ran, so every click needs a fresh
            // press.
            if (click)
            {
                if (OnClick != null)
                {
                    OnClick(this);
                }
            }
            click = false;
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.btn.Background = this.hoverColor;
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Leaving cancels a pending press and restores the normal background.
            this.click = false;
            this.btn.Background = this.normalColor;
        }
    }
}
