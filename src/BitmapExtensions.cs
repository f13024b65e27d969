/*
 * Converts a GDI+ bitmap into a WPF ImageSource by going through a native HBITMAP handle.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public static class BitmapExtensions
    {
        public static ImageSource ToImageSource(this System.Drawing.Bitmap bitmap)
        {
            IntPtr handle = bitmap.GetHbitmap();
            var sizeOptions = BitmapSizeOptions.FromWidthAndHeight(bitmap.Width, bitmap.Height);
            try
            {
                return Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
            }
            finally
            {
                // GetHbitmap allocates a GDI object that the garbage collector does not track, so
                // the finally block deletes it even if the conversion throws.
                NativeMethods.DeleteObject(handle);
            }
        }
    }
}
