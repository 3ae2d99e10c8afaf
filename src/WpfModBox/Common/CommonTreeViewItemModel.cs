/*
 * Holds one node's data and its links to Parent and Children. Caption, IsExpanded and IsChecked
 * raise PropertyChanged through Changed on every set, even when the value does not change. Tag,
 * Id, Parent, Children and Menu raise nothing, so a bound view updates only for the first three.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;

namespace WpfModBox.Common
{
    /// <summary>
    /// One node of a CommonTreeView. The tree follows changes of Caption, IsExpanded and
    /// IsChecked.
    /// </summary>
    public class CommonTreeViewItemModel : INotifyPropertyChanged
    {
        private string caption;
        private bool isExpanded;
        private bool isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public object Tag { get; set; }

        public string Id { get; set; }

        public CommonTreeViewItemModel Parent { get; set; }

        /// <summary>
        /// Only the list reference is fixed. Adding or removing children raises no notice.
        /// </summary>
        public List<CommonTreeViewItemModel> Children { get; } = new List<CommonTreeViewItemModel>();

        public ContextMenu Menu { get; set; }

        public string Caption
        {
            get { return caption; }
            set { caption = value; Changed(nameof(Caption)); }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; Changed(nameof(IsExpanded)); }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set { isChecked = value; Changed(nameof(IsChecked)); }
        }

        private void Changed(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
