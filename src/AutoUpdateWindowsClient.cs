/*
 * Wraps an auto-update client with WPF dialogs. Updates reach the user either through the client's
 * UpdateAvailable event or through CheckForUpdate, which runs a manual check in a modal checking
 * window. Both paths end in ShowUpdateAvailable, which either opens the download window or, when
 * the user declines, saves a deferral time in the deployment tool configuration. The event handler
 * reads that deferral and stays silent until it has passed. While a manual check runs, the handler
 * is detached so that an event raised during the check cannot open a second prompt.
 */
using FenleVik.SignatureAgent.AutoUpdate;
using FenleVik.SignatureAgent.BusinessLogic;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    public class AutoUpdateWindowsClient
    {
        public AutoUpdateClient AutoUpdateClient { get; } = new AutoUpdateClient();

        public AutoUpdateWindowsClient()
        {
            // The context is captured from whichever thread runs this constructor and is handed to
            // the client.
            AutoUpdateClient.SynchronizationContext = AsyncOperationManager.SynchronizationContext;
            AutoUpdateClient.UpdateAvailable += AutoUpdateClient_UpdateAvailable;
        }

        public void CheckForUpdate(Window owner)
        {
            CheckingForUpdatesWindow checkingForUpdatesWindow = null;
            try
            {
                // The handler is detached before the dialog opens and is reattached in the finally
                // block, so it comes back even when the dialog throws.
                AutoUpdateClient.UpdateAvailable -= AutoUpdateClient_UpdateAvailable;

                checkingForUpdatesWindow = new CheckingForUpdatesWindow(this);
                checkingForUpdatesWindow.Owner = owner;
                checkingForUpdatesWindow.ShowDialog();
            }
            catch (AutoUpdateException exception)
            {
                MessageBox.Show("An error occurred while checking for updates. " + exception.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                // The window closes itself at the end of its Loaded handler, so IsLoaded is
                // checked before Close is called again.
                if (checkingForUpdatesWindow != null && checkingForUpdatesWindow.IsLoaded)
                {
                    checkingForUpdatesWindow.Close();
                }
            }
            finally
            {
                AutoUpdateClient.UpdateAvailable += AutoUpdateClient_UpdateAvailable;
            }
        }

        public void ShowUpdateAvailable(Version latestVersion, Window owner)
        {
            bool update;
            // When options are hidden, the dialog has no enabled cancel button and its result is
            // ignored, so the update always proceeds.
            if (!AutoUpdateConfiguration.Current.ShowOptions)
            {
                var updateAvailableWindow = new UpdateAvailableWindow
                {
                    Owner = owner,
                    EnableCancelButton = false,
                    Message = "An update to FenleVik Signature Deployment Tool is available. The update will now be installed.",
                    NewVersion = latestVersion,
                    CurrentVersion = AppInformation.Version
                };

                updateAvailableWindow.ShowDialog();
                update = true;
            }
            else
            {
                var updateAvailableWindow = new UpdateAvailableWindow
                {
                    Owner = owner,
                    NewVersion = latestVersion,
                    CurrentVersion = AppInformation.Version
                };

                // ShowDialog returns a nullable bool. Only an explicit true counts as acceptance;
                // false or null leads to a deferral.
                update = updateAvailableWindow.ShowDialog() == true;
            }

            if (update)
            {
                // If the offered version is lower than the running one, a downgrade is needed. For
                // example, 2.1 offered while 2.3 runs gives true.
                bool isDowngradeRequired = latestVersion < AppInformation.Version;
                var downloaderWindow = new DownloadingUpdateWindow(AutoUpdateClient, isDowngradeRequired) { Owner = owner };
                downloaderWindow.ShowDialog();
            }
            else
            {
                // The deferral ends at 09:00 local time on the next day. For example, declining at
                // 22:30 defers until 09:00 the following morning.
                DateTime tomorrowMorning = DateTime.Now.Date.AddDays(1);
                var deferUpdatesUntil = new DateTime(
                    tomorrowMorning.Year,
                    tomorrowMorning.Month,
                    tomorrowMorning.Day,
                    9, 0, 0);

                // The time is stored in UTC to match the DateTime.UtcNow comparison in the event
                // handler.
                DeploymentToolConfiguration.Current.DeferUpdatesUntil = deferUpdatesUntil.ToUniversalTime();
                DeploymentToolConfiguration.Current.SaveChanges();
            }
        }

        private void AutoUpdateClient_UpdateAvailable(object sender, UpdateAvailableEventArgs e)
        {
            // A missing or expired deferral lets the prompt through. An event that arrives before
            // the deferral time is ignored.
            if (DeploymentToolConfiguration.Current.DeferUpdatesUntil == null || DeploymentToolConfiguration.Current.DeferUpdatesUntil <= DateTime.UtcNow)
            {
                // The expired deferral is cleared here; declining again sets a new one.
                DeploymentToolConfiguration.Current.DeferUpdatesUntil = null;

                // A hidden main window is shown first because it becomes the owner of the update
                // dialog.
                if (Application.Current.MainWindow != null && !Application.Current.MainWindow.IsVisible)
                {
                    Application.Current.MainWindow.Show();
                }

                ShowUpdateAvailable(e.AutoUpdateResponse.LatestVersion, Application.Current.MainWindow);
            }
        }
    }
}
