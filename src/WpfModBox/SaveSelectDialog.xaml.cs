/*
 * Dialog that lists save files so one can be chosen for restore or deleted. It reads the Saves
 * folder resolved by PathEx.GetFullPath, sorts the files newest first by last write time, and
 * wraps each in ItemInfo so the list shows names without extensions. The chosen file is tracked in
 * SelectFile; OK asks for confirmation and closes with true so the caller can read SelectFile.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using WPFCustomMessageBox;

namespace WpfModBox
{
    /// <summary>
    /// List entry for one file: keeps the full path for selection and the name without extension
    /// for display through ToString.
    /// </summary>
    public class ItemInfo
    {
        public string FullName;
        public string Name;

        public ItemInfo(System.IO.FileInfo file)
        {
            FullName = file.FullName;
            Name = System.IO.Path.GetFileNameWithoutExtension(FullName);
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// SaveListDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SaveListDialog : System.Windows.Window
    {
        public string SelectFile
        {
            get;
            set;
        }

        /// <summary>
        /// Used only in the restore confirmation text; the list itself is read from ./Saves, not
        /// from this path.
        /// </summary>
        private string SavePath;

        public SaveListDialog(string savePath)
        {
            SavePath = savePath;
            // InitializeComponent must run before the handler is attached and before LoadFiles
            // fills listSave, since both use the list control.
            InitializeComponent();
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.listSave.SelectionChanged += ListSave_SelectionChanged;
            LoadFiles();
        }

        private void ListSave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves SelectFile at its previous value.
            if (listSave.SelectedItem != null)
            {
                ItemInfo info = listSave.SelectedItem as ItemInfo;
                if (info != null)
                {
                    this.SelectFile = info.FullName;
                }
            }
        }

        private void LoadFiles()
        {
            string root = PathEx.GetFullPath("./Saves");
            // A missing folder leaves ItemsSource untouched.
            if (System.IO.Directory.Exists(root))
            {
                System.IO.DirectoryInfo directoryInfo = new System.IO.DirectoryInfo(root);
                System.IO.FileInfo[] files = directoryInfo.GetFiles();
                FillFiles(files);
            }
        }

        private void FillFiles(System.IO.FileInfo[] files)
        {
            bool desc = true;
            // While desc is true, a file written later comes before an earlier one; equal times
            // compare as 0, and Array.Sort gives such files no guaranteed order.
            Array.Sort(files, (x, y) =>
            {
                if (x.LastWriteTime > y.LastWriteTime)
                {
                    return desc ? -1 : 1;
                }
                else if (x.LastWriteTime < y.LastWriteTime)
                {
                    return desc ? 1 : -1;
                }
                return 0;
            });

            List<ItemInfo> list = new List<ItemInfo>();
            if (files != null)
            {
                for (int i = 0; i < files.Length; i++)
                {
                    System.IO.FileInfo file = files[i];
                    list.Add(new ItemInfo(files[i]));
                }
            }
            this.listSave.ItemsSource = list;
        }

        private System.Windows.Controls.ListBoxItem toItem(System.IO.FileInfo file)
        {
            System.Windows.Controls.ListBoxItem item = new System.Windows.Controls.ListBoxItem();
            item.Tag = file.FullName;
            item.Content = System.IO.Path.GetFileNameWithoutExtension(file.FullName);
            return item;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // OK needs a selection and a Yes answer; answering No leaves the dialog open.
            if (string.IsNullOrEmpty(SelectFile))
            {
                MessageBoxEx.Show("请选择一个存档");
                return;
            }
            if (MessageBoxResult.Yes == MessageBoxEx.Show("当前存档位置：" + SavePath, "是否还原存档【" + System.IO.Path.GetFileNameWithoutExtension(SelectFile) + "】", MessageBoxButton.YesNo))
            {
                base.DialogResult = true;
            }
            
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.DialogResult = false;
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(SelectFile))
            {
                MessageBoxEx.Show("请选择一个存档");
                return;
            }
            if (MessageBoxResult.Yes == MessageBoxEx.Show("是否删除存档【" + System.IO.Path.GetFileNameWithoutExtension(SelectFile) + "】", "询问", MessageBoxButton.YesNo))
            {
                try
                {
                    PathEx.DeleteFile(SelectFile);
                    // SelectFile is cleared before the reload so it no longer points at the
                    // deleted file; any failure in the block shows one message and keeps the
                    // dialog open.
                    SelectFile = null;
                    LoadFiles();
                }
                catch { MessageBoxEx.Show("删除失败"); }
            }
        }
    }
}
