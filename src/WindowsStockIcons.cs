/*
 * Supplies the system Information icon, and a WPF ImageSource of it with alpha kept. On Windows
 * 6.x and later it uses the shell stock icon API; on older systems it uses
 * SystemIcons.Information.
 */
using System;
using System.Drawing;
using System.Windows.Media;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public static class WindowsStockIcons
    {
        const uint SHGSI_ICON = 0x000000100;
        const uint SHGSI_LARGEICON = 0x000000000;

        public static Icon Information
        {
            get
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    var stockIconInfo = new SHSTOCKICONINFO();
                    // The shell API needs cbSize set to the struct size before the call.
                    stockIconInfo.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(SHSTOCKICONINFO));

                    NativeMethods.SHGetStockIconInfo(SHSTOCKICONID.SIID_INFO, SHGSI_ICON, ref stockIconInfo);

                    // The clone owns its own handle, so the handle returned by the shell can be
                    // destroyed right away.
                    var icon = (Icon)Icon.FromHandle(stockIconInfo.hIcon).Clone();
                    NativeMethods.DestroyIcon(stockIconInfo.hIcon);
                    return icon;
                }
                else
                {
                    return SystemIcons.Information;
                }
            }
        }

        public static ImageSource InformationImageSource
        {
            get
            {
                // Each access builds a new icon and converts it through ToAlphaBitmap and
                // ToImageSource, so the result is not cached.
                return Information.ToAlphaBitmap().ToImageSource();
            }
        }
    }
}
