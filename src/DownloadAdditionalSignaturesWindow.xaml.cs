/*
 * Code-behind for a modal dialog where a user sets up two optional extra signatures: a second,
 * temporary signature for their own default address, and a signature for another address that can
 * also be pushed to a cloud mail service. The caller fills the public properties before showing
 * the window, Window_Loaded copies them into the controls, and okButton_Click validates the input
 * and writes it back before setting DialogResult. The checkbox handlers enable or disable each
 * section's controls, and the cloud controls also show or hide an Office 365 error label. The two
 * download buttons fetch a signature right away and report each outcome in a message box.
 */
namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    using FenleVik.SignatureAgent.BusinessLogic;
    using FenleVik.SignatureAgent.BusinessLogic.SignatureDownload;
    using System;
    using System.Configuration;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for DownloadAdditionalSignaturesWindow.xaml
    /// </summary>
    public partial class DownloadAdditionalSignaturesWindow : Window
    {
        #region Public Constructors

        public DownloadAdditionalSignaturesWindow()
        {
            this.InitializeComponent();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Email address of the user's main account; it is shown read-only and used for the first
        /// section's edit and download actions.
        /// </summary>
        public String DefaultEmailAddress { get; set; }

        /// <summary>
        /// Name of the second signature for the default address; Window_Loaded ticks the first
        /// section only when this is non-empty, and okButton_Click sets it to null when that
        /// section is unticked.
        /// </summary>
        public String TemporarySignatureName { get; set; }

        /// <summary>
        /// Other email address; okButton_Click sets it to null when its section is unticked, and
        /// Window_Loaded ticks that section only when both this and
        /// SecondaryEmailAddressSignatureName are non-empty.
        /// </summary>
        public String SecondaryEmailAddress { get; set; }

        public String SecondaryEmailAddressSignatureName { get; set; }

        /// <summary>
        /// Cloud target for the other address; any value other than LocalComputerSyncOnly ticks
        /// cloudSyncCheckBox on load, and the value maps to combo box index (value - 1).
        /// </summary>
        public CloudDeploymentMode SecondaryEmailCloudDeploymentMode { get; set; }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Makes every control in the first section follow the checkbox; a null IsChecked counts as
        /// unticked. The two warnings turn red when active and use the system gray text brush when
        /// inactive, so they do not stand out on disabled controls.
        /// </summary>
        private void EnableDisableSameEmailAddress()
        {
            var enabled = (sameEmailAddressCheckBox.IsChecked ?? false);
            this.sameEmailAddressSignatureNameLabel.IsEnabled = enabled;
            this.sameEmailAddressSignatureNameTextBox.IsEnabled = enabled;
            this.editYourSignatureButton.IsEnabled = enabled;
            this.downloadYourSignatureNowButton.IsEnabled = enabled;
            this.editYourSignatureWarningTextBlock.IsEnabled = enabled;
            this.temporarySignatureWarningTextBlock.IsEnabled = enabled;

            if (enabled)
            {
                this.editYourSignatureWarningTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                this.temporarySignatureWarningTextBlock.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                this.editYourSignatureWarningTextBlock.Foreground = SystemColors.GrayTextBrush;
                this.temporarySignatureWarningTextBlock.Foreground = SystemColors.GrayTextBrush;
            }
        }

        /// <summary>
        /// Same pattern for the other-address section, including both cloud sync controls. The
        /// Office 365 error label is recomputed when the section is turned on and is always hidden
        /// when it is turned off, so it never shows beside disabled controls.
        /// </summary>
        private void EnableDisableOtherEmailAddress()
        {
            var enabled = (this.otherEmailAddressCheckBox.IsChecked ?? false);
            this.otherEmailAddressLabel.IsEnabled = enabled;
            this.otherEmailAddressTextBox.IsEnabled = enabled;
            this.otherEmailAddressWarningLabel.IsEnabled = enabled;
            this.otherEmailAddressSignatureNameLabel.IsEnabled = enabled;
            this.otherEmailAddressSignatureNameTextBox.IsEnabled = enabled;
            this.editThisSignatureButton.IsEnabled = enabled;
            this.downloadThisSignatureNowButton.IsEnabled = enabled;
            this.cloudSyncCheckBox.IsEnabled = enabled;
            this.cloudSyncComboBox.IsEnabled = enabled;
            
            if (enabled)
            {
                this.UpdateOffice365ErrorVisibility();
            }
            else
            {
                this.office365SignatureDownloadErrorLabel.Visibility = Visibility.Hidden;
            }

            if (enabled)
            {
                this.otherEmailAddressWarningLabel.Foreground = new SolidColorBrush(Colors.Red);
            }
            else
            {
                this.otherEmailAddressWarningLabel.Foreground = SystemColors.GrayTextBrush;
            }
        }

        /// <summary>
        /// Combo box index i stands for the mode whose numeric value is i + 1, so index 0 maps to
        /// mode value 1. The label shows only when cloud sync is ticked, the selection maps to
        /// Office365, and the stored configuration records that the last Office 365 sync for the
        /// secondary address failed.
        /// </summary>
        private void UpdateOffice365ErrorVisibility()
        {
            var isOffice365Selected = ((this.cloudSyncCheckBox.IsChecked ?? false) && ((this.cloudSyncComboBox.SelectedIndex + 1) == (Int32)CloudDeploymentMode.Office365));
            // The label field can still be null if a control event fires while the XAML is
            // loading, so the visibility is set only once the label exists.
            if (this.office365SignatureDownloadErrorLabel != null)
            {
                if (isOffice365Selected && !DeploymentToolConfiguration.Current.SecondaryEmailLastOffice365SyncSucceeded)
                {
                    this.office365SignatureDownloadErrorLabel.Visibility = Visibility.Visible;
                }
                else
                {
                    this.office365SignatureDownloadErrorLabel.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Runs once the window is shown, so the caller must set the public properties before then.
        /// Setting IsChecked raises the Checked or Unchecked handlers whenever the value changes,
        /// and those handlers enable or disable the dependent controls.
        /// </summary>
        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            this.sameEmailAddressTextRun.Text = this.DefaultEmailAddress;
            this.sameEmailAddressCheckBox.IsChecked = (!String.IsNullOrEmpty(TemporarySignatureName));
            this.sameEmailAddressSignatureNameTextBox.Text = TemporarySignatureName;
            this.otherEmailAddressCheckBox.IsChecked = (!String.IsNullOrEmpty(SecondaryEmailAddress) && !String.IsNullOrEmpty(SecondaryEmailAddressSignatureName));
            this.otherEmailAddressTextBox.Text = SecondaryEmailAddress;
            this.otherEmailAddressSignatureNameTextBox.Text = SecondaryEmailAddressSignatureName;
            this.cloudSyncCheckBox.IsChecked = (this.SecondaryEmailCloudDeploymentMode != CloudDeploymentMode.LocalComputerSyncOnly);
            // LocalComputerSyncOnly has no combo entry, so the selection is left at its XAML
            // default in that case.
            if (this.SecondaryEmailCloudDeploymentMode != CloudDeploymentMode.LocalComputerSyncOnly)
            {
                this.cloudSyncComboBox.SelectedIndex = ((Int32)this.SecondaryEmailCloudDeploymentMode - 1);
            }
            // Works from the stored mode, not the combo box, so the error label matches the saved
            // state when the dialog opens.
            if ((this.SecondaryEmailCloudDeploymentMode == CloudDeploymentMode.Office365)
                && !DeploymentToolConfiguration.Current.SecondaryEmailLastOffice365SyncSucceeded)
            {
                this.office365SignatureDownloadErrorLabel.Visibility = Visibility.Visible;
            }
            else
            {
                this.office365SignatureDownloadErrorLabel.Visibility = Visibility.Hidden;
            }
            // When no Google Apps authentication info is available, the combo entry at index 1 is
            // removed.
            if (!GoogleAppsConfiguration.Current.IsGoogleAppsAuthInfoAvailable)
            {
                this.cloudSyncComboBox.Items.RemoveAt(1);
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure: a missing second-signature name, then
        /// a missing other address, then a missing name for the other signature. Each failure shows
        /// an error and moves focus to the empty box. Only null or whitespace-only text counts as
        /// missing.
        /// </summary>
        private void okButton_Click(Object sender, RoutedEventArgs e)
        {
            SignatureValidationResult error;

            if ((this.sameEmailAddressCheckBox.IsChecked ?? false)
                && String.IsNullOrWhiteSpace(this.sameEmailAddressSignatureNameTextBox.Text))
            {
                MessageBox.Show("You must enter a name for your Second Signature.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                this.sameEmailAddressSignatureNameTextBox.Focus();
                return;
            }
            else if ((this.otherEmailAddressCheckBox.IsChecked ?? false)
                && String.IsNullOrWhiteSpace(this.otherEmailAddressTextBox.Text))
            {
                MessageBox.Show("You must enter Your Other Email Address to edit the signature.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                this.otherEmailAddressTextBox.Focus();
                return;
            }
            else if ((this.otherEmailAddressCheckBox.IsChecked ?? false)
                     && String.IsNullOrWhiteSpace(this.otherEmailAddressSignatureNameTextBox.Text))
            {
                MessageBox.Show("You must enter a name for your Second Signature.", this.Title, MessageBoxButton.OK, MessageBoxImage.Error);
                this.otherEmailAddressSignatureNameTextBox.Focus();
                return;
            }

            // From here the public properties are overwritten even if the validation below fails,
            // so callers should use them only when ShowDialog returns true.
            if (this.sameEmailAddressCheckBox.IsChecked ?? false)
            {
                this.TemporarySignatureName = this.sameEmailAddressSignatureNameTextBox.Text;
            }
            else
            {
                this.TemporarySignatureName = null;
            }

            if (this.otherEmailAddressCheckBox.IsChecked ?? false)
            {
                this.SecondaryEmailAddress = this.otherEmailAddressTextBox.Text;
                this.SecondaryEmailAddressSignatureName = this.otherEmailAddressSignatureNameTextBox.Text;
            }
            else
            {
                this.SecondaryEmailAddress = null;
                this.SecondaryEmailAddressSignatureName = null;
            }

            // The cloud mode counts only when both the other-address section and cloud sync are
            // ticked; in every other case it falls back to LocalComputerSyncOnly.
            if ((this.otherEmailAddressCheckBox.IsChecked ?? false)
                && (this.cloudSyncCheckBox.IsChecked ?? false))
            {
                this.SecondaryEmailCloudDeploymentMode = (CloudDeploymentMode)(this.cloudSyncComboBox.SelectedIndex + 1);
            }
            else
            {
                this.SecondaryEmailCloudDeploymentMode = CloudDeploymentMode.LocalComputerSyncOnly;
            }

            // A null result means the secondary settings are valid; otherwise the result carries
            // the message to show.
            error = DeploymentToolConfiguration.ValidateSecondarySignatures(this.SecondaryEmailAddress, this.SecondaryEmailCloudDeploymentMode);

            if (error == null)
            {
                // Setting DialogResult to true is what lets the caller tell OK apart from Cancel
                // or closing the window.
                this.DialogResult = true;
                this.Close();
            }
            else
            {
                // IsSignatureSetup is nullable, so the help page opens in the browser only when it
                // is explicitly false; null and true skip it.
                if (error.IsSignatureSetup.HasValue && error.IsSignatureSetup.Value == false)
                {
                    System.Diagnostics.Process.Start("https://www.signaturehelp.example/pages/signature-not-found.html");
                }
                MessageBox.Show("You must correct the following errors:\r\n" + error.ErrorMessage, this.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Closes without setting DialogResult, so ShowDialog does not return true and the caller
        /// should ignore the properties.
        /// </summary>
        private void cancelButton_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void sameEmailAddressCheckBox_Checked(Object sender, RoutedEventArgs e)
        {
            this.EnableDisableSameEmailAddress();
        }

        private void sameEmailAddressCheckBox_Unchecked(Object sender, RoutedEventArgs e)
        {
            this.EnableDisableSameEmailAddress();
        }

        /// <summary>
        /// Opens the web signature editor for the default address, URI-escaped as a query value;
        /// Uri.EscapeDataString throws on null, so DefaultEmailAddress must be set.
        /// </summary>
        private void editYourSignatureButton_Click(Object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.signatureportal.example/signatures/redir.php?email=" + Uri.EscapeDataString(this.DefaultEmailAddress));
        }

        /// <summary>
        /// Only an empty name is rejected here. The check validates the current main configuration,
        /// not the secondary settings, and the download runs on the UI thread.
        /// </summary>
        private void downloadYourSignatureNowButton_Click(Object sender, RoutedEventArgs e)
        {
            if (this.sameEmailAddressSignatureNameTextBox.Text.Length > 0)
            {
                SignatureValidationResult error = DeploymentToolConfiguration.Current.Validate();
                if (error == null)
                {
                    try
                    {
                        UserSignatureDownloader downloader = new UserSignatureDownloader();
                        downloader.DownloadSignature(this.DefaultEmailAddress, this.sameEmailAddressSignatureNameTextBox.Text);

                        var downloadConfirmationWindow = new DownloadYourSignatureConfirmationWindow()
                        {
                            Owner = this
                        };
                        downloadConfirmationWindow.ShowDialog();
                    }
                    catch (System.Net.WebException webException)
                    {
                        MessageBox.Show("An error occurred while attempting to download signatures. Details: " + webException.Message, "Download All", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (System.Net.ProtocolViolationException ex)
                    {
                        MessageBox.Show("An error occurred while attempting to download signatures. Details: " + ex.Message, "Download All", MessageBoxButton.OK, MessageBoxImage.Error);
                        SentryHelper.CaptureHandledException(ex);
                    }
                    catch (SignatureDownloadException ex)
                    {
                        MessageBox.Show(ex.Message, "Download Signature", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Opens the help page only when IsSignatureSetup is explicitly false, then
                    // shows the validation message in every error case.
                    if (error.IsSignatureSetup.HasValue)
                    {
                        if (error.IsSignatureSetup.Value == false)
                        {
                            System.Diagnostics.Process.Start("https://www.signaturehelp.example/pages/signature-not-found.html");
                        }
                    }

                    MessageBox.Show("Your Signature cannot be downloaded until the following errors are corrected:\r\n" + error.ErrorMessage, "Outlook Signature Deployment Tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
            }
            else
            {
                MessageBox.Show("You must enter a name for your Second Signature.", "Download Signature", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void otherEmailAddressCheckBox_Checked(Object sender, RoutedEventArgs e)
        {
            this.EnableDisableOtherEmailAddress();
        }

        private void otherEmailAddressCheckBox_Unchecked(Object sender, RoutedEventArgs e)
        {
            this.EnableDisableOtherEmailAddress();
        }

        private void editThisSignatureButton_Click(Object sender, RoutedEventArgs e)
        {
            // Only an empty address is rejected before opening the web editor for the other
            // address.
            if (this.otherEmailAddressTextBox.Text.Length > 0)
            {
                System.Diagnostics.Process.Start("https://www.signatureportal.example/signatures/redir.php?email=" + Uri.EscapeDataString(this.otherEmailAddressTextBox.Text));
            }
            else
            {
                MessageBox.Show("You must enter the other email address to edit the signature.", "Edit This Signature", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Downloads the other address's signature locally and confirms that step first. If cloud
        /// sync is ticked, it then pushes the signature to the selected service, so a failed push
        /// is reported after a local success has already been shown. Being async void, any
        /// exception not caught below goes to the dispatcher instead of a caller.
        /// </summary>
        private async void downloadThisSignatureNowButton_Click(Object sender, RoutedEventArgs e)
        {
            if (this.otherEmailAddressSignatureNameTextBox.Text.Length > 0)
            {
                SignatureValidationResult error = DeploymentToolConfiguration.Current.Validate();
                if (error == null)
                {
                    try
                    {
                        UserSignatureDownloader downloader = new UserSignatureDownloader();
                        downloader.DownloadSignature(this.otherEmailAddressTextBox.Text, this.otherEmailAddressSignatureNameTextBox.Text);

                        MessageBox.Show("Your signature was downloaded successfully.", "Download Your Signature", MessageBoxButton.OK, MessageBoxImage.Information);

                        if (this.cloudSyncCheckBox.IsChecked == true)
                        {
                            // The mode comes from the live combo selection, not from
                            // SecondaryEmailCloudDeploymentMode, so unsaved changes apply here.
                            CloudDeploymentMode deploymentMode = (CloudDeploymentMode)(cloudSyncComboBox.SelectedIndex + 1);

                            if (deploymentMode == CloudDeploymentMode.Office365)
                            {
                                AzureAuthHelper authHelper = new AzureAuthHelper(this);

                                Microsoft.Identity.Client.AuthenticationResult authResult;
                                try
                                {
                                    // ConfigureAwait(true) resumes on the UI thread, which the
                                    // message boxes and text box reads after this await require.
                                    authResult = await authHelper.Authenticate(true, false).ConfigureAwait(true);
                                }
                                catch (Microsoft.Identity.Client.MsalException ex)
                                {
                                    // A null result sends control to the shared failure branch
                                    // below, so an MSAL error shows two messages: the exception
                                    // details and then the general Office 365 failure.
                                    authResult = null;

                                    SentryHelper.CaptureHandledException(ex);
                                    MessageBox.Show("An error occurred while trying to push your signature to Office 365.\r\nDetails: " + ex.Message, "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }

                                bool result;
                                // With no access token the push is never tried and counts as a
                                // failure.
                                if (authResult?.AccessToken != null)
                                {
                                    Office365Service service = new Office365Service(authResult.AccessToken);

                                    // The signature name is passed so that this named signature is
                                    // the one sent to the mailbox.
                                    result = downloader.PushToCloudService(service, this.otherEmailAddressTextBox.Text, this.otherEmailAddressSignatureNameTextBox.Text);
                                }
                                else
                                {
                                    result = false;
                                }

                                if (result == true)
                                {
                                    MessageBox.Show("Your signature was downloaded and pushed to Office 365 successfully.", "Download Your Signature", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                                else
                                {
                                    MessageBox.Show("Could not save your signature to Office 365. Check that your Office 365 credentials were entered correctly and your Office 365 account is has permissions to access this mailbox.", "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            // This is a separate check, not an else-branch, but a mode can match
                            // only one of the two. The Google Apps push gets a null signature name
                            // and shows a message only on failure.
                            if (deploymentMode == CloudDeploymentMode.GoogleApps)
                            {
                                GoogleAppsService service = new GoogleAppsService();

                                Boolean result = downloader.PushToCloudService(service, this.otherEmailAddressTextBox.Text, null);

                                if (result == false)
                                {
                                    MessageBox.Show("Could not save your signature to Google Apps. Contact your administrator to confirm your Google Apps configuration is correct.", "Google Apps Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                        }
                    }
                    catch (System.Net.WebException webException)
                    {
                        MessageBox.Show("An error occurred while attempting to download signatures. Details: " + webException.Message, "Download All", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    catch (System.Net.ProtocolViolationException ex)
                    {
                        MessageBox.Show("An error occurred while attempting to download signatures. Details: " + ex.Message, "Download All", MessageBoxButton.OK, MessageBoxImage.Error);
                        SentryHelper.CaptureHandledException(ex);
                    }
                    catch (SignatureDownloadException ex)
                    {
                        MessageBox.Show(ex.Message, "Download Signature", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Same handling as in the first download button, but the message refers to
                    // saving configuration changes.
                    if (error.IsSignatureSetup.HasValue)
                    {
                        if (error.IsSignatureSetup.Value == false)
                        {
                            System.Diagnostics.Process.Start("https://www.signaturehelp.example/pages/signature-not-found.html");
                        }
                    }

                    MessageBox.Show("The Configuration changes cannot be saved until the following errors are corected:\r\n" + error.ErrorMessage, "Outlook Signature Deployment Tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                MessageBox.Show("You must enter a name for your Second Signature.", "Download Signature", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The cloud checkbox and combo box handlers all recompute the Office 365 error label, so
        /// it follows every change of either control.
        /// </summary>
        private void cloudSyncCheckBox_Checked(Object sender, RoutedEventArgs e)
        {
            this.UpdateOffice365ErrorVisibility();
        }

        private void cloudSyncCheckBox_Unchecked(Object sender, RoutedEventArgs e)
        {
            this.UpdateOffice365ErrorVisibility();
        }

        private void cloudSyncComboBox_SelectionChanged(Object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            this.UpdateOffice365ErrorVisibility();
        }

        #endregion Private Methods
    }
}
