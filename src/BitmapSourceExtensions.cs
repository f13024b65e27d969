using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Media.Imaging;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    internal static class BitmapSourceExtensions
    {
        public static unsafe Icon ToIcon(this BitmapSource srs)
        {
            int w = srs.PixelWidth;
            int h = srs.PixelHeight;
            int stride = w * ((srs.Format.BitsPerPixel + 7) / 8);
            var bits = new byte[h * stride];
            srs.CopyPixels(bits, stride, 0);
            Icon retIcon;
            fixed (byte* ptr = bits)
            {
                IntPtr intptr = new IntPtr(ptr);
                using (var bitmap = new Bitmap(w, h, stride, PixelFormat.Format32bppPArgb, intptr))
                {
                    IntPtr hIcon = bitmap.GetHicon();
                    retIcon = (Icon)Icon.FromHandle(hIcon).Clone();
                    NativeMethods.DestroyIcon(hIcon);
                }
            }

            return retIcon;
        }
    }
}
