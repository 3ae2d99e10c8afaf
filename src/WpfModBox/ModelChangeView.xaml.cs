/*
 * A labelled list of ChangeModel entries. It shows a title and lets a caller select the entry
 * whose Model matches a given string.
 */
using System.Windows.Controls;

namespace WpfModBox
{
    /// <summary>
    /// ModelChangeView.xaml 的交互逻辑
    /// </summary>
    public partial class ModelChangeView : UserControl
    {
        public ModelChangeView()
        {
            InitializeComponent();
        }

        public string ModModelName
        {
            get
            {
                if (title.Content != null)
                {
                    return title.Content.ToString();
                }

                return null;
            }
            // Each underscore is doubled so the label shows it literally rather than as an
            // access-key marker, and null shows as empty. The getter returns the stored form, so
            // "a_b" reads back as "a__b".
            set { title.Content = value == null ? "" : value.ToString().Replace("_", "__"); }
        }

        private System.Collections.Generic.List<ChangeModel> _Items;
        public System.Collections.Generic.List<ChangeModel> Items
        {
            get
            {
                return _Items;
            }
            set
            {
                _Items = value;
                // Replacing the list rebinds the control. Changes made inside the same List
                // instance are not announced.
                this.items.ItemsSource = _Items;
            }
        }

        /// <summary>
        /// Selects the first match. With no match or no list, the current selection is left as it
        /// is.
        /// </summary>
        public void Choose(string model)
        {
            if (_Items != null)
            {
                for (var i = 0; i < _Items.Count; i++)
                {
                    if (model == _Items[i].Model)
                    {
                        this.items.SelectedIndex = i;
                        return;
                    }
                }
            }
        }
    }
}
