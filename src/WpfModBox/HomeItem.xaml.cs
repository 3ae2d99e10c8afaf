/*
 * Clickable home-screen tile that shows an icon, title and description, highlights on hover and
 * reports presses through OnClick. Mouse enter and leave flip IsHover, recolor both labels through
 * ChangeTextColor, and show or hide the two hover images. The HoverColor and NormalColor setters
 * call the same method, so a new brush appears at once in whichever state the tile is in.
 */
using Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfModBox
{
    /// <summary>
    /// The handler receives the view that was clicked.
    /// </summary>
    public delegate void OnViewClick(UIElement view);
    public partial class HomeItem : UserControl
    {
        /// <summary>
        /// Raised with this tile as the view when the image is pressed; with no subscribers the
        /// press does nothing.
        /// </summary>
        public event OnViewClick OnClick;
        private bool IsHover = false;
        /// <summary>
        /// Defaults: hover is a yellow tone and normal is white; both can be replaced through the
        /// properties below.
        /// </summary>
        private Brush hoverColor = new SolidColorBrush(Color.FromRgb(225, 225, 30));
        private Brush normalColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        public HomeItem()
        {
            InitializeComponent();
        }
        [System.ComponentModel.Browsable(true),
System.ComponentModel.Description("标题"),
System.ComponentModel.Category("自定义")]
        public Brush HoverColor
        {
            get { return hoverColor; }
            set { hoverColor = value; ChangeTextColor(); }
        }

        [System.ComponentModel.Browsable(true),
System.ComponentModel.Description("标题"),
System.ComponentModel.Category("自定义")]
        public Brush NormalColor
        {
            get { return normalColor; }
            set { normalColor = value; ChangeTextColor(); }
        }


        [System.ComponentModel.Browsable(true),
System.ComponentModel.Description("标题"),
System.ComponentModel.Category("自定义")]
        public string Text
        {
            // Returns null when the label has no content, otherwise the content's string form, so
            // non-string content reads back as its ToString text.
            get { return tb_title.Content == null ? null : tb_title.Content.ToString(); }
            set { tb_title.Content = (value); }
        }

        [System.ComponentModel.Browsable(true),
System.ComponentModel.Description("描述"),
System.ComponentModel.Category("自定义")]
        public string Desc
        {
            get { return tb_desc.Content==null?null: tb_desc.Content.ToString(); }
            set { tb_desc.Content = value; }
        }

        [System.ComponentModel.Browsable(true),
System.ComponentModel.Description("图标"),
System.ComponentModel.Category("自定义")]
        public ImageSource Source
        {
            get { return imgIcon.Source; }
            set { imgIcon.Source = value; }
        }

        private void HomeItem_MouseLeave(object sender, MouseEventArgs e)
        {
            this.IsHover = false;
            this.ChangeTextColor();
            this.imgTitleHover.Visibility = Visibility.Hidden;
            this.imgIconHover.Visibility = Visibility.Hidden;
        }

        private void HomeItem_MouseEnter(object sender, MouseEventArgs e)
        {
            this.IsHover = true;
            this.ChangeTextColor();
            this.imgTitleHover.Visibility = Visibility.Visible;
            this.imgIconHover.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Applies one brush to both labels according to IsHover, so the title and description
        /// always share a color.
        /// </summary>
        private void ChangeTextColor()
        {
            if (IsHover)
            {
                this.tb_title.Foreground = hoverColor;
                this.tb_desc.Foreground = hoverColor;
            }
            else
            {
                this.tb_title.Foreground = normalColor;
                this.tb_desc.Foreground = normalColor;
            }

        }


        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Fires on mouse down, not on a full click, so a press that is dragged away still
            // counts, because mouse up does nothing.
            OnClick?.Invoke(this);
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
