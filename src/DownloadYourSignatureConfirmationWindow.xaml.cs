/*
 * Modal information prompt that uses a stock information image and the system message font,
 * removes its title-bar icon once the native window exists, and returns true when OK is clicked.
 */
using System;
using System.Windows;
using System.Windows.Interop;
// ReSharper disable InconsistentNaming

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    /// <summary>
    /// Interaction logic for DownloadYourSignatureConfirmationWindow.xaml
    /// </summary>
    public partial class DownloadYourSignatureConfirmationWindow
    {
        public DownloadYourSignatureConfirmationWindow()
        {
            InitializeComponent();
            iconImage.Source = WindowsStockIcons.InformationImageSource;
            FontFamily = SystemFonts.MessageFontFamily;
            FontSize = SystemFonts.MessageFontSize;
        }

        private void RemoveIcon()
        {
            // The handle exists only after source initialization, which is why this runs from
            // OnSourceInitialized and not from the constructor.
            var hwnd = new WindowInteropHelper(this).Handle;
            var extendedStyle = NativeMethods.GetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE);
            // OR-ing in the modal-frame style keeps the existing bits and drops the caption icon;
            // both icon sizes are then cleared.
            NativeMethods.SetWindowLong(hwnd, NativeMethods.GWL_EXSTYLE, extendedStyle | NativeMethods.WS_EX_DLGMODALFRAME);
            NativeMethods.SendMessage(hwnd, NativeMethods.WM_SETICON, new IntPtr(NativeMethods.ICON_BIG), IntPtr.Zero);
            NativeMethods.SendMessage(hwnd, NativeMethods.WM_SETICON, IntPtr.Zero, IntPtr.Zero);
            // Frame-changed applies the new style; the zero size and position are ignored under
            // the no-move and no-size flags.
            NativeMethods.SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0,
                NativeMethods.SWP_FRAMECHANGED | NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOZORDER);
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            RemoveIcon();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
