/*
 * Builds a Bitmap from an icon while keeping per-pixel transparency. It reads the icon's color
 * bitmap through GetIconInfo. If that bitmap has 32 bits per pixel and any pixel is partly
 * transparent, the pixels are read as ARGB and copied; otherwise the output of Icon.ToBitmap is
 * used.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public static class IconExtensions
    {
        public static Bitmap ToAlphaBitmap(this Icon icon)
        {
            NativeMethods.GetIconInfo(icon.Handle, out ICONINFO iconInfo);

            Bitmap bitmap = Bitmap.FromHbitmap(iconInfo.hbmColor);
            // GetIconInfo hands over both bitmaps for the caller to delete. FromHbitmap has
            // already copied the color bitmap, so both handles can be freed here.
            NativeMethods.DeleteObject(iconInfo.hbmColor);
            NativeMethods.DeleteObject(iconInfo.hbmMask);

            // Below 32 bits per pixel there is no alpha byte to keep.
            if (Image.GetPixelFormatSize(bitmap.PixelFormat) < 32)
            {
                bitmap.Dispose();
                return icon.ToBitmap();
            }

            var rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, bitmap.PixelFormat);

            // The locked pixels are read as Format32bppArgb so that the fourth byte of each pixel
            // counts as alpha.
            var iconBitmap = new Bitmap(bitmapData.Width, bitmapData.Height, bitmapData.Stride, PixelFormat.Format32bppArgb, bitmapData.Scan0);

            bool alpha = false;
            for (int y = 0; y <= bitmapData.Height - 1; y++)
            {
                for (int x = 0; x <= bitmapData.Width - 1; x++)
                {
                    var color = Color.FromArgb(Marshal.ReadInt32(bitmapData.Scan0, bitmapData.Stride * y + 4 * x));
                    // Only a partial alpha value proves per-pixel alpha. For example, a pixel with
                    // alpha 128 picks the alpha path, while an icon whose pixels all have alpha 0
                    // or 255 falls back to ToBitmap.
                    if ((color.A > 0) & (color.A < 255))
                    {
                        alpha = true;
                        break;
                    }
                }

                if (alpha)
                {
                    break;
                }
            }

            bitmap.UnlockBits(bitmapData);

            using (bitmap)
            using (iconBitmap)
            {
                if (alpha)
                {
                    // The copy owns its pixel memory, so it stays valid after bitmap and
                    // iconBitmap are disposed.
                    return new Bitmap(iconBitmap);
                }
                else
                {
                    using (Bitmap iconToBitmap = icon.ToBitmap())
                    {
                        return new Bitmap(iconToBitmap);
                    }
                }
            }
        }
    }
}
