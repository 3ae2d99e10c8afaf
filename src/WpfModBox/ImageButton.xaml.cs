/*
 * Implements a clickable control made of an image and a text block, whose picture and text colour
 * follow its disabled, pressed and hovered state. Mouse handlers update private flags and then
 * call ChangeImage and ChangeTextColor. These pick the first matching state that has a resource
 * set. Setters such as Enable, IsHover, Source and TextColor call the same helpers, so changes
 * show at once. A click is raised on mouse up only when the press began on the control and the
 * control is enabled.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WpfModBox {
  /// <summary>
  ///   ImageButton.xaml 的交互逻辑
  /// </summary>
  public partial class ImageButton {
    private bool _IsHover;
    private bool _IsPressed;
    private Brush _TextColor;
    private ImageSource normalImage;
    private bool _Enable;

    public ImageButton() {
      EnableHover = true;
      // These run before InitializeComponent, and the Enable setter calls both helpers; with every
      // image and colour still null, no branch matches, so img1 and text1 are not touched yet.
      Enable = true;
      InitializeComponent();
    }

    public bool EnableHover { get; set; }

    /// <summary>
    /// Unlike the mouse handlers, this setter refreshes the look regardless of EnableHover, which
    /// lets FAQPage keep a tab button in its hovered look.
    /// </summary>
    public bool IsHover {
      get => _IsHover;
      set {
        _IsHover = value;
        ChangeTextColor();
        ChangeImage();
      }
    }

    [Browsable(true)]
    [Description("按下颜色")]
    [Category("自定义")]
    public Brush TextPressedColor { get; set; }

    [Browsable(true)]
    [Description("悬停颜色")]
    [Category("自定义")]
    public Brush TextHoverColor { get; set; }

    [Browsable(true)]
    [Description("禁用颜色")]
    [Category("自定义")]
    public Brush DisableColor { get; set; }

    [Browsable(true)]
    [Description("正常颜色")]
    [Category("自定义")]
    public Brush TextColor {
      get { return _TextColor; }
      set {
        _TextColor = value;
        ChangeTextColor();
      }
    }

    [Browsable(true)]
    [Description("字体大小")]
    [Category("自定义")]
    public double TextSize {
      get { return text1.FontSize; }
      set { text1.FontSize = value; }
    }

    [Browsable(true)]
    [Description("字体")]
    [Category("自定义")]
    public FontFamily TextFont {
      get { return text1.FontFamily; }
      set { text1.FontFamily = value; }
    }

    [Browsable(true)]
    [Description("文字")]
    [Category("自定义")]
    public string Text {
      get { return text1.Text; }
      set { text1.Text = value; }
    }

    public object Content {
      get { return text1.Text; }
      // Null becomes an empty string and any other value is shown through ToString, so the getter
      // returns the text rather than the assigned object.
      set { text1.Text = value == null ? "" : value.ToString(); }
    }

    [Browsable(true)]
    [Description("悬停图片")]
    [Category("自定义")]
    public ImageSource HoverImage { get; set; }

    [Browsable(true)]
    [Description("按下图片")]
    [Category("自定义")]
    public ImageSource PressedImage { get; set; }

    [Browsable(true)]
    [Description("通常图片")]
    [Category("自定义")]
    public ImageSource Source {
      get => normalImage;
      set {
        normalImage = value;
        ChangeImage();
      }
    }

    [Browsable(true)]
    [Description("禁用图片")]
    [Category("自定义")]
    public ImageSource DisableImage { get; set; }

    public bool Enable {
      get => _Enable;
      set {
        _Enable = value;
        ChangeImage();
        ChangeTextColor();
      }
    }

    [Browsable(true)]
    [Description("文字间距")]
    [Category("自定义")]
    public Thickness Padding {
      get => text1.Padding;
      set => text1.Padding = value;
    }

    /// <summary>
    /// Because Height and Width are declared with new rather than override, img1 and group are
    /// resized only when these properties are set through an ImageButton-typed reference.
    /// </summary>
    public new double Height {
      get => base.Height;
      set {
        base.Height = value;
        img1.Height = value;
        group.Height = value;
      }
    }

    public new double Width {
      get => base.Width;
      set {
        base.Width = value;
        img1.Width = value;
        group.Width = value;
      }
    }

    public event RoutedEventHandler Click;
    public event OnViewClick OnClick;

    /// <summary>
    /// Set by mouse down and cleared by mouse leave or mouse up, so pressing, dragging off the
    /// control and releasing raises no click.
    /// </summary>
    private bool click;

    private void UserControl_MouseDown(object sender, MouseButtonEventArgs e) {
      click = true;
      _IsPressed = true;
      if (EnableHover) {
        ChangeTextColor();
        ChangeImage();
      }
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
      _IsHover = true;
      if (EnableHover) {
        ChangeTextColor();
        ChangeImage();
      }
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
      click = false;
      _IsHover = false;
      if (EnableHover) {
        ChangeTextColor();
        ChangeImage();
      }
    }

    private void UserControl_MouseUp(object sender, MouseButtonEventArgs e) {
      // OnClick is raised before Click, both with this control as the sender; the press state
      // below is cleared whether or not a click fired.
      if (click && Enable) {
        OnClick?.Invoke(this);
        Click?.Invoke(this, e);
      }
      click = false;
      _IsPressed = false;
      if (EnableHover) {
        ChangeTextColor();
        ChangeImage();
      }
    }

    /// <summary>
    /// Priority is disabled, then pressed, then hover, then normal. Each branch applies only when
    /// its image is set; otherwise the current source stays.
    /// </summary>
    private void ChangeImage() {
      if (!Enable && DisableImage != null) img1.Source = DisableImage;
      else if (_IsPressed && PressedImage != null) {
        img1.Source = PressedImage;
      }
      else if (_IsHover && HoverImage != null) {
        img1.Source = HoverImage;
      }
      else if (normalImage != null) {
        img1.Source = normalImage;
      }
    }

    private void ChangeTextColor() {
      if (!Enable && DisableColor != null) text1.Foreground = DisableColor;
      else if (_IsPressed && TextPressedColor != null) {
        text1.Foreground = TextPressedColor;
      }
      else if (EnableHover && _IsHover && TextHoverColor != null) {
        text1.Foreground = TextHoverColor;
      }
      else if (_TextColor != null) {
        text1.Foreground = _TextColor;
      }
    }
  }
}
