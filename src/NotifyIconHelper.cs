/*
 * Tray icon tied to a WPF window and built from the window's icon and title. Double-clicking it
 * shows and activates the window, and the single Exit menu item sets ExitRequested before closing
 * the window. The window's Closed event disposes the menu and the icon, whatever caused the close.
 */
using System;
using System.Windows;
using Forms = System.Windows.Forms;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public class NotifyIconHelper
    {
        private readonly Window ownerWindow;
        private readonly Forms.NotifyIcon notifyIcon = new Forms.NotifyIcon();

        public NotifyIconHelper(Window ownerWindow)
        {
            this.ownerWindow = ownerWindow;

            // The cast requires the window's Icon to be a BitmapSource; any other ImageSource
            // throws here.
            var bitmapSource = (System.Windows.Media.Imaging.BitmapSource)ownerWindow.Icon;
            this.notifyIcon.Icon = bitmapSource.ToIcon();
            notifyIcon.Visible = true;
            notifyIcon.Text = ownerWindow.Title;
            notifyIcon.DoubleClick += this.notifyIcon_DoubleClick;

            var exitMenuItem = new Forms.MenuItem() {Text = "E&xit"};
            exitMenuItem.Click += this.exitMenuItem_Click;

            var iconContextMenu = new Forms.ContextMenu();
            iconContextMenu.MenuItems.Add(exitMenuItem);

            notifyIcon.ContextMenu = iconContextMenu;
            ownerWindow.Closed += this.ownerWindow_Closed;
        }

        /// <summary>
        /// Set only by the Exit item, before the window is closed, so handlers for that close can
        /// read it.
        /// </summary>
        public bool ExitRequested { get; set; }

        private void notifyIcon_DoubleClick(object sender, EventArgs e)
        {
            if (ownerWindow.Visibility == Visibility.Hidden)
            {
                ownerWindow.Show();
            }

            ownerWindow.Activate();
        }

        private void exitMenuItem_Click(object sender, EventArgs e)
        {
            ExitRequested = true;
            notifyIcon.Visible = false;
            ownerWindow.Close();
        }

        private void ownerWindow_Closed(object sender, EventArgs e)
        {
            notifyIcon.ContextMenu.Dispose();
            notifyIcon.Dispose();
        }
    }
}
