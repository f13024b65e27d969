/*
 * Modal window shown by AutoUpdateWindowsClient.CheckForUpdate. When it loads, it asks the client
 * for update info. An available update or required downgrade goes back to ShowUpdateAvailable with
 * this window as owner; otherwise the user is told the version is current. The window closes
 * itself whatever the outcome, and its cancel button cancels the pending request.
 */
using FenleVik.SignatureAgent.AutoUpdate;
using System.Windows;
using System.Windows.Input;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    /// <summary>
    /// Interaction logic for CheckingForUpdatesWindow.xaml
    /// </summary>
    public partial class CheckingForUpdatesWindow : Window
    {
        private readonly AutoUpdateWindowsClient autoUpdateWindowsClient;

        public CheckingForUpdatesWindow(AutoUpdateWindowsClient autoUpdateWindowsClient)
        {
            InitializeComponent();
            this.autoUpdateWindowsClient = autoUpdateWindowsClient;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.Wait;
            try
            {
                AutoUpdateResponse autoUpdateResponse = await autoUpdateWindowsClient.AutoUpdateClient.GetUpdateInfo();
                if (autoUpdateResponse.IsUpdateAvailable || autoUpdateResponse.IsDowngradeRequired)
                {
                    // ShowUpdateAvailable is modal, so this window stays open until the update or
                    // deferral dialog finishes.
                    autoUpdateWindowsClient.ShowUpdateAvailable(autoUpdateResponse.LatestVersion, this);
                }
                else
                {
                    MessageBox.Show("You are currently running the latest version of " + AppInformation.ProductName + ".", AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (AutoUpdateException exception)
            {
                // A failure that follows a user cancel is not reported; IsCancelled separates that
                // case from a real error.
                if (!autoUpdateWindowsClient.AutoUpdateClient.IsCancelled)
                {
                    MessageBox.Show(exception.Message, AppInformation.ProductName, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            finally
            {
                Cursor = Cursors.Arrow;

                // Closing here is why CheckForUpdate checks IsLoaded before it closes this window
                // itself.
                Close();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is signalled before closing, so the pending check in Window_Loaded ends
            // through the cancelled path.
            autoUpdateWindowsClient.AutoUpdateClient.Cancel();
            Close();
        }
    }
}
