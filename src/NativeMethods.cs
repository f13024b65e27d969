/*
 * Declares the Win32 calls, constants and structs that the deployment tool reaches through
 * P/Invoke. Shell32 supplies the stock information icon, user32 and gdi32 read and free icon
 * handles and their bitmaps and change a window's extended style, icon and frame, and wininet
 * reports whether the computer is connected. The structs use sequential layout so their fields
 * line up with the native structures the calls fill.
 */
using System;
using System.Runtime.InteropServices;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    internal static class NativeMethods
    {
        internal const int GWL_EXSTYLE = -20;
        internal const int WS_EX_DLGMODALFRAME = 0x0001;
        internal const int WM_SETICON = 0x0080;
        internal const int ICON_BIG = 1;
        /// <summary>
        /// Together with SWP_FRAMECHANGED, these flags let SetWindowPos redraw the frame after a
        /// style change without moving, resizing or reordering the window.
        /// </summary>
        internal const uint SWP_NOSIZE = 0x0001;
        internal const uint SWP_NOMOVE = 0x0002;
        internal const uint SWP_NOZORDER = 0x0004;
        internal const uint SWP_FRAMECHANGED = 0x0020;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        internal static extern int SHGetStockIconInfo(SHSTOCKICONID siid, uint uFlags, ref SHSTOCKICONINFO psii);

        [DllImport("user32.dll")]
        internal static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

        [DllImport("user32.dll")]
        internal static extern bool DestroyIcon(IntPtr hIcon);

        [DllImport("gdi32.dll")]
        internal static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll")]
        internal static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        internal static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        internal static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        [DllImport("wininet.dll")]
        internal static extern bool InternetGetConnectedState(ref INTERNET_CONNECTION_STATE lpdwFlags, int dwReserved);
    }

    internal enum SHSTOCKICONID : uint
    {
        SIID_INFO = 79
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct SHSTOCKICONINFO
    {
        /// <summary>
        /// This must hold the struct's marshalled size before SHGetStockIconInfo is called, because
        /// the function uses it to tell which layout it was given.
        /// </summary>
        public uint cbSize;
        public IntPtr hIcon;
        public int iSysImageIndex;
        public int iIcon;
        /// <summary>
        /// Fixed at 260 characters so that the marshalled struct has the same size as the native
        /// one.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szPath;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct ICONINFO
    {
        public bool fIcon;
        public int xHotspot;
        public int yHotspot;
        /// <summary>
        /// GetIconInfo creates both bitmaps and the caller owns them, so they are freed with
        /// DeleteObject.
        /// </summary>
        public IntPtr hbmMask;
        public IntPtr hbmColor;
    }

    [Flags]
    internal enum INTERNET_CONNECTION_STATE
    {
        INTERNET_CONNECTION_MODEM = 0x01,
        INTERNET_CONNECTION_LAN = 0x02,
        INTERNET_CONNECTION_PROXY = 0x04,
        INTERNET_CONNECTION_OFFLINE = 0x20,
        INTERNET_CONNECTION_CONFIGURED = 0x40
    }
}
