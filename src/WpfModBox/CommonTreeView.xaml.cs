using System.Collections;
using System.Windows.Controls;

namespace WpfModBox
{
    /// <summary>
    /// A tree of CommonTreeViewItemModel nodes, each with a check box, its caption and its menu.
    /// </summary>
    public partial class CommonTreeView : UserControl
    {
        public CommonTreeView()
        {
            InitializeComponent();
        }

        public IEnumerable ItemsSource
        {
            get { return innerTree.ItemsSource; }
            set { innerTree.ItemsSource = value; }
        }
    }
}
