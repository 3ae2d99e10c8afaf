/*
 * Shows a titled group of check boxes, or radio buttons in radio mode, with one control per item
 * in _Items labelled by the item's ToString. Add appends one item and its control;
 * NotiftyDataSetChagned rebuilds the controls from _Items and reuses existing ones where index and
 * type match. Setting RadioMode forces a full rebuild with the other control type. Each control
 * forwards its check, click and enable changes as group events that carry the item's index and the
 * control. Width and Height keep the group box and inner list sized with the control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace WpfModBox
{
    public delegate void OnGroupCheck(CheckBoxGroup group, int index, ToggleButton view);
    public delegate void OnGroupClick(CheckBoxGroup group, int index, ToggleButton view);
    public delegate void OnGroupEnableChanged(CheckBoxGroup group, int index, ToggleButton view);

    /// <summary>
    /// checkboxgroup.xaml 的交互逻辑
    /// </summary>
    public partial class CheckBoxGroup : UserControl
    {
        private bool _RadioMode;
        public event OnGroupEnableChanged OnGroupEnableChanged;
        public event OnGroupClick OnGroupClick;
        public event OnGroupCheck OnGroupCheck;
        /// <summary>
        /// The items in display order; their index is the index passed to the group events.
        /// </summary>
        private List<object> _Items;
        public CheckBoxGroup()
        {
            _RadioMode = false;
            _Items = new List<object>();
            InitializeComponent();
        }
        /// <summary>
        /// Hides the base Width, so setting it through a base-typed reference does not resize the
        /// inner group box and list.
        /// </summary>
        new public double Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                base.Width = value;
                groupbox.Width = value;
                list.Width = value;
            }
        }
        public double Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                base.Height = value;
                groupbox.Height = value;
                // The list gets 28 units less than the control, e.g. 200 gives 172, leaving the
                // rest to the group box around it.
                list.Height = value - 28;
            }
        }
        public void NotiftyDataSetChagned(bool changeMode = false)
        {

            int itemCount = _Items == null ? 0 : _Items.Count;
            var currentCount = list.Children.Count;
            // A mode change or an empty item list clears every control before rebuilding.
            if (changeMode || itemCount == 0)
            {
                //更换了类型，刷新整个list
                currentCount = 0;
                list.Children.Clear();
            }
            else
            {
                currentCount = list.Children.Count;
                // The loop runs down to index 0, so when items shrink every control is removed and
                // all items get new controls.
                if (itemCount < currentCount)
                {
                    //需要减少一些
                    for (int index = currentCount - 1; index >= 0; index--)
                    {
                        list.Children.RemoveAt(index);
                    }
                }
            }
            if (itemCount == 0)
            {
                return;
            }
            // Each item gets an equal share of the list height, e.g. 100 over 4 items gives 25; an
            // unset (NaN) height gives 0, which leaves the control heights unchanged.
            int height = list.Height > 0 ? (int)(list.Height / itemCount) : 0;
            for (int i = 0; i < itemCount; i++)
            {
                // A rebuild resets state: in radio mode only the first item is checked, in check
                // box mode none are, and every control is enabled.
                AddItem(_Items[i], RadioMode ? i == 0 : false, false, i, height);
            }
        }
        /// <summary>
        /// The new control's index is the current child count, which matches the item's index only
        /// while the list holds one control per item; h of 0 or less leaves the height unset.
        /// </summary>
        public ToggleButton Add(object obj, bool check, bool read, int h)
        {
            _Items.Add(obj);
            return AddItem(obj, check, read, list.Children.Count, h);
        }
        /// <summary>
        /// Each control whose state changes raises OnGroupEnableChanged through its handler; exview
        /// is left as it is.
        /// </summary>
        public void SetEnable(bool enable, UIElement exview)
        {
            foreach (var v in list.Children)
            {
                if (v != exview)
                {
                    (v as UIElement).IsEnabled = enable;
                }
            }
        }
        /// <summary>
        /// Reuses the control at index i when it has the type for the current mode; otherwise a new
        /// control is appended at the end of the list, not inserted at i.
        /// </summary>
        private ToggleButton AddItem(object item, bool check, bool read, int i, int h)
        {
            var currentCount = list.Children.Count;
            //RadioMode
            ToggleButton view = null;
            if (_RadioMode)
            {
                if (i < currentCount)
                {
                    view = list.Children[i] as RadioButton;
                }
                if (view == null)
                {
                    view = new RadioButton();
                    list.Children.Add(view);
                }
            }
            else
            {
                if (i < currentCount)
                {
                    view = list.Children[i] as CheckBox;
                }
                if (view == null)
                {
                    view = new CheckBox();
                    list.Children.Add(view);
                }
            }

            view.IsChecked = check;
            view.IsEnabled = !read;
            // The 10-unit inset leaves room for the 3-unit margin on each side.
            view.Width = list.Width - 10;
            if (h > 0)
            {
                view.Height = h;
            }
            view.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            view.Margin = new System.Windows.Thickness(3, 3, 3, 3);
            view.Content = item.ToString();
            // A control reused at index i already has its handlers.
            if (i < currentCount && list.Children[i] == view)
            {
                return view;
            }
            // The handlers capture i and view, so every event reports the index the control was
            // created with. Checked and Unchecked both raise OnGroupCheck, and listeners read
            // view.IsChecked to tell them apart.
            view.Checked += delegate (object sender, RoutedEventArgs e)
            {
                OnGroupCheck?.Invoke(this, i, view);
            };
            view.Unchecked += delegate (object sender, RoutedEventArgs e)
            {
                OnGroupCheck?.Invoke(this, i, view);
            };

            view.Click += delegate (object sender, RoutedEventArgs e)
            {
                OnGroupClick?.Invoke(this, i, view);
            };
            view.IsEnabledChanged += delegate (object sender, System.Windows.DependencyPropertyChangedEventArgs e)
            {
                OnGroupEnableChanged?.Invoke(this, i, view);
            };
            return view;
        }
        /// <summary>
        /// Every assignment rebuilds the controls, even when the value does not change, so check
        /// states are reset.
        /// </summary>
        public bool RadioMode
        {
            get { return _RadioMode; }
            set
            {
                _RadioMode = value;
                NotiftyDataSetChagned(true);
            }
        }
        public string Title
        {
            get
            {
                // An unset header gives null, not an empty string.
                if (groupbox.Header != null)
                {
                    return groupbox.Header.ToString();
                }
                return null;

            }
            set
            {
                groupbox.Header = value;
            }
        }
    }
}
