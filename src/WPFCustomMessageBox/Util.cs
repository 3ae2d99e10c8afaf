/*
 * Converts a System.Drawing icon into a WPF ImageSource through its native handle, taking the
 * whole icon because the rectangle is empty.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WPFCustomMessageBox {
    static class Util {
        internal static ImageSource ToImageSource(this Icon icon) {
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
    }
}
