/*
 * Shows the progress of an update download run by an AutoUpdateClient, then hands off to the
 * installer. The constructor subscribes to the client's progress events, and loading the window
 * starts the download. Each progress report moves the bar. Reaching 100 percent without a cancel
 * launches the installer and shuts the application down. Cancel stops the client and closes the
 * window, and errors from starting the download or the installer are shown in a message box before
 * the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using FenleVik.SignatureAgent.AutoUpdate;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    /// <summary>
    /// Interaction logic for DownloadingUpdateWindow.xaml
    /// </summary>
    public partial class DownloadingUpdateWindow : Window
    {
        private readonly AutoUpdateClient autoUpdateClient;
        private readonly bool isDowngrade;

        public DownloadingUpdateWindow(AutoUpdateClient autoUpdateClient, bool isDowngrade)
        {
            InitializeComponent();

            this.autoUpdateClient = autoUpdateClient;
            // Subscribing before Window_Loaded starts the download means no early progress report
            // is missed.
            this.autoUpdateClient.DownloadProgressChanged += new ProgressChangedEventHandler(autoUpdateClient_DownloadProgressChanged);

            this.isDowngrade = isDowngrade;
        }

        private async void Window_Loaded(object sender, EventArgs e)
        {
            Cursor = Cursors.Wait;
            try
            {
                await autoUpdateClient.DownloadUpdate();
            }
            catch (AutoUpdateException ex)
            {
                MessageBox.Show("Unable to start the update. " + ex.Message, AppInformation.ProductName,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                Close();
            }
            finally
            {
                Cursor = Cursors.Arrow;
            }
        }

        private void autoUpdateClient_DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            progressBar.Value = e.ProgressPercentage;

            // The IsCancelled check keeps a cancelled download that still reports 100 percent from
            // launching the installer.
            if (e.ProgressPercentage == 100 && !autoUpdateClient.IsCancelled)
            {
                progressBar.Value = 100;

                try
                {
                    // Launch installer and close the application
                    autoUpdateClient.LaunchInstaller(isDowngrade);
                    Application.Current.Shutdown();
                }
                catch (AutoUpdateException ex)
                {
                    MessageBox.Show(ex.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                    Close();
                }
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            autoUpdateClient.Cancel();
            Close();
        }
    }
}
