/*
 * Converts a WPF BitmapSource into a GDI+ Icon. The pixels are copied into a pinned buffer,
 * wrapped as a 32-bit premultiplied ARGB bitmap, and turned into an icon handle.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    internal static class BitmapSourceExtensions
    {
        public static unsafe Icon ToIcon(this BitmapSource bitmapSource)
        {
            int w = bitmapSource.PixelWidth;
            int h = bitmapSource.PixelHeight;
            // Bytes per pixel are rounded up. For example, 32 bits per pixel gives 4 bytes, so a
            // 48-pixel row takes 192 bytes. The buffer is read as Format32bppPArgb, so the source
            // needs 4 bytes per pixel.
            int stride = w * ((bitmapSource.Format.BitsPerPixel + 7) / 8);
            var bits = new byte[h * stride];
            bitmapSource.CopyPixels(bits, stride, 0);
            Icon icon;
            fixed (byte* ptr = bits)
            {
                IntPtr pixels = new IntPtr(ptr);
                // The Bitmap reads straight from the buffer, so it must be created and used inside
                // the fixed block while the array is pinned.
                using (var bitmap = new Bitmap(w, h, stride, PixelFormat.Format32bppPArgb, pixels))
                {
                    IntPtr hIcon = bitmap.GetHicon();
                    // Cloning gives an Icon that owns its own handle, so the handle from GetHicon
                    // can be destroyed at once.
                    icon = (Icon)Icon.FromHandle(hIcon).Clone();
                    NativeMethods.DestroyIcon(hIcon);
                }
            }

            return icon;
        }
    }
}
