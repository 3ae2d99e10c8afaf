// Stand-in for the WPFFolderBrowser package, which is not served: the members that
// DataSettingDialog uses, doing the work with WPF's own Microsoft.Win32.OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace WPFFolderBrowser
{
    public class WPFFolderBrowserDialog : IDisposable
    {
        private readonly OpenFolderDialog dialog;

        public WPFFolderBrowserDialog(string title)
        {
            dialog = new OpenFolderDialog() { Title = title };
        }

        public string InitialDirectory
        {
            get { return dialog.InitialDirectory; }
            set { dialog.InitialDirectory = value; }
        }

        /// <summary>
        /// The folder the user chose.
        /// </summary>
        public string FileName
        {
            get { return dialog.FolderName; }
        }

        public bool? ShowDialog()
        {
            return dialog.ShowDialog();
        }

        public void Dispose()
        {
        }
    }
}
