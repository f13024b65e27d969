using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using FenleVik.SignatureAgent.BusinessLogic;
using FenleVik.SignatureAgent.BusinessLogic.SignatureDownload;
using FenleVik.SignatureAgent.AutoUpdate;
using Microsoft.Identity.Client;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
	public class MainWindow : Window, IComponentConnector
	{
		private delegate void UpdateEmailAddressDelegate(string emailAddress);

		private delegate void SetOffice365ErrorVisibilityDelegate(Visibility visibility);

		private const int FiveMinutesMilliseconds = 300000;

		private readonly NotifyIconHelper notifyIconHelper;

		private readonly Timer timer = new Timer();

		private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();

		internal Label emailAddressLabel;

		internal TextBox emailAddressTextBox;

		internal Button editYourSignatureButton;

		internal Button downloadYourSignatureNowButton;

		internal Button downloadAdditionalSignaturesButton;

		internal Label downloadIntervalLabel;

		internal Xceed.Wpf.Toolkit.IntegerUpDown downloadIntervalIntegerUpDown;

		internal Label hoursLabel;

		internal Label emailAddressHelperLabel;

		internal CheckBox repliesForwardsCheckBox;

		internal CheckBox cloudSyncCheckBox;

		internal ComboBox cloudSyncComboBox;

		internal Label office365SignatureDownloadErrorLabel;

		internal CheckBox checkForUpdatesCheckBox;

		internal Button saveAndExitButton;

		internal Button cancelButton;

		internal TextBlock versionNumberTextBlock;

		internal TextBlock checkForUpdateHyperlink;

		private bool _contentLoaded;

		public MainWindow()
		{
			InitializeComponent();
			DataObject.AddPastingHandler(downloadIntervalIntegerUpDown, downloadIntervalTextBox_Paste);
			timer.Interval = FiveMinutesMilliseconds;
			timer.Elapsed += timer_Elapsed;
			backgroundWorker.DoWork += backgroundWorker_DoWork;
			backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
			timer.Start();
			App app = (App)Application.Current;
			app.EmailAddressDetectionComplete += App_EmailAddressDetectionComplete;
			if (app.LoadInBackground || app.LoadInvisible)
			{
				Visibility = Visibility.Hidden;
				ShowInTaskbar = false;
			}
			if (!app.LoadInvisible)
			{
				notifyIconHelper = new NotifyIconHelper(this);
			}
		}

		public void DownloadSignatures()
		{
			UserSignatureDownloader userSignatureDownloader = new UserSignatureDownloader();
			if (userSignatureDownloader.CanDownload())
			{
				backgroundWorker.RunWorkerAsync();
			}
		}

		private void UpdateOffice365ErrorVisibility()
		{
			bool isOffice365Selected = cloudSyncCheckBox.IsChecked == true && (CloudDeploymentMode)(cloudSyncComboBox.SelectedIndex + 1) == CloudDeploymentMode.Office365;
			if (office365SignatureDownloadErrorLabel != null)
			{
				if (isOffice365Selected && !DeploymentToolConfiguration.Current.LastOffice365SyncSucceeded)
				{
					office365SignatureDownloadErrorLabel.Visibility = Visibility.Visible;
				}
				else
				{
					office365SignatureDownloadErrorLabel.Visibility = Visibility.Hidden;
				}
			}
		}

		private void UpdateEmailAddress(string emailAddress)
		{
			if (Dispatcher.CheckAccess())
			{
				if (string.IsNullOrEmpty(emailAddressTextBox.Text))
				{
					emailAddressTextBox.Text = emailAddress;
				}
			}
			else
			{
				UpdateEmailAddressDelegate method = UpdateEmailAddress;
				Dispatcher.Invoke(method, emailAddress);
			}
		}

		private void SetOffice365ErrorVisibility(Visibility visibility)
		{
			if (Dispatcher.CheckAccess())
			{
				office365SignatureDownloadErrorLabel.Visibility = visibility;
				return;
			}
			SetOffice365ErrorVisibilityDelegate method = SetOffice365ErrorVisibility;
			Dispatcher.Invoke(method, visibility);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (!AutoUpdateConfiguration.Current.ShowOptions)
			{
				checkForUpdatesCheckBox.Visibility = Visibility.Hidden;
				checkForUpdateHyperlink.Visibility = Visibility.Hidden;
			}
			versionNumberTextBlock.Text = $"Version {AppInformation.Version}";
			emailAddressTextBox.Text = DeploymentToolConfiguration.Current.EmailAddress;
			downloadIntervalIntegerUpDown.Value = DeploymentToolConfiguration.Current.DownloadIntervalHours;
			if (DeploymentToolConfiguration.Current.AllowUserToChooseReplyForwardSignature)
			{
				repliesForwardsCheckBox.Visibility = Visibility.Visible;
			}
			else
			{
				repliesForwardsCheckBox.Visibility = Visibility.Hidden;
			}
			repliesForwardsCheckBox.IsChecked = DeploymentToolConfiguration.Current.SetDefaultReplyForwardSignature;
			cloudSyncCheckBox.IsChecked = DeploymentToolConfiguration.Current.CloudDeploymentMode != CloudDeploymentMode.None;
			if (DeploymentToolConfiguration.Current.CloudDeploymentMode != CloudDeploymentMode.None)
			{
				cloudSyncComboBox.SelectedIndex = (int)(DeploymentToolConfiguration.Current.CloudDeploymentMode - 1);
			}
			if (DeploymentToolConfiguration.Current.CloudDeploymentMode == CloudDeploymentMode.Office365 && !DeploymentToolConfiguration.Current.LastOffice365SyncSucceeded)
			{
				office365SignatureDownloadErrorLabel.Visibility = Visibility.Visible;
			}
			else
			{
				office365SignatureDownloadErrorLabel.Visibility = Visibility.Hidden;
			}
			if (!GoogleAppsConfiguration.Current.IsGoogleAppsAuthInfoAvailable)
			{
				cloudSyncComboBox.Items.RemoveAt(1);
			}
			checkForUpdatesCheckBox.IsChecked = DeploymentToolConfiguration.Current.EnableAutoUpdate;
			if (!string.IsNullOrEmpty(DeploymentToolConfiguration.Current.EmailAddress))
			{
				DownloadSignatures();
			}
			if (IsVisible)
			{
				BringIntoView();
				Activate();
			}
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			if (notifyIconHelper != null && !notifyIconHelper.ExitRequested)
			{
				e.Cancel = true;
				Visibility = Visibility.Hidden;
			}
		}

		private void App_EmailAddressDetectionComplete(object sender, EventArgs e)
		{
			UpdateEmailAddress(DeploymentToolConfiguration.Current.EmailAddress);
		}

		private void downloadIntervalTextBox_Paste(object sender, DataObjectPastingEventArgs e)
		{
			if (!e.SourceDataObject.GetDataPresent(DataFormats.Text, true) || !(e.SourceDataObject.GetData(DataFormats.Text) is string text))
			{
				return;
			}
			StringBuilder stringBuilder = new StringBuilder();
			foreach (char c in text)
			{
				if (char.IsNumber(c))
				{
					stringBuilder.Append(c);
				}
			}
			if (stringBuilder.Length != text.Length)
			{
				e.DataObject = new DataObject(DataFormats.Text, stringBuilder.ToString());
			}
		}

		private void downloadIntervalIntegerUpDown_LostFocus(object sender, RoutedEventArgs e)
		{
			if (!downloadIntervalIntegerUpDown.Value.HasValue)
			{
				downloadIntervalIntegerUpDown.Value = DeploymentToolConfiguration.Current.DownloadIntervalHours;
			}
		}

		private void cancelButton_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}

		private async void saveAndExitButton_Click(object sender, RoutedEventArgs e)
		{
			DeploymentToolConfiguration.Current.EmailAddress = emailAddressTextBox.Text;
			if (downloadIntervalIntegerUpDown.Value.HasValue)
			{
				DeploymentToolConfiguration.Current.DownloadIntervalHours = downloadIntervalIntegerUpDown.Value.Value;
			}
			if (repliesForwardsCheckBox.IsVisible)
			{
				DeploymentToolConfiguration.Current.SetDefaultReplyForwardSignature = repliesForwardsCheckBox.IsChecked == true;
			}
			if (cloudSyncCheckBox.IsChecked == true)
			{
				DeploymentToolConfiguration.Current.CloudDeploymentMode = (CloudDeploymentMode)(cloudSyncComboBox.SelectedIndex + 1);
			}
			else
			{
				DeploymentToolConfiguration.Current.CloudDeploymentMode = CloudDeploymentMode.None;
			}
			DeploymentToolConfiguration.Current.EnableAutoUpdate = (checkForUpdatesCheckBox.IsChecked == true);
			SignatureValidationResult signatureValidationResult = DeploymentToolConfiguration.Current.Validate();
			if (signatureValidationResult == null)
			{
				bool shouldSave = true;
				if (DeploymentToolConfiguration.Current.CloudDeploymentMode == CloudDeploymentMode.Office365)
				{
					AzureAuthHelper azureAuthHelper = new AzureAuthHelper(this);
					try
					{
						AuthenticationResult authenticationResult = await azureAuthHelper.Authenticate(true, false).ConfigureAwait(continueOnCapturedContext: true);
						if (authenticationResult?.AccessToken == null)
						{
							MessageBox.Show("An error occurred while trying to authenticate with Office 365.\r\nNo authentication token was returned by Office 365.", "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
							shouldSave = false;
						}
					}
					catch (MsalException ex)
					{
						shouldSave = false;
						SentryHelper.CaptureHandledException(ex);
						MessageBox.Show("An error occurred while trying to authenticate with Office 365.\r\nDetails: " + ex.Message, "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
				}
				if (shouldSave)
				{
					DeploymentToolConfiguration.Current.SaveChanges();
					Close();
				}
			}
			else
			{
				if (signatureValidationResult.IsSignatureSetup == false)
				{
					Process.Start("https://www.branding-portal.example/pages/signature-not-found.html");
				}
				MessageBox.Show("The Configuration changes cannot be saved until the following errors are corrected:\r\n" + signatureValidationResult.ErrorMessage, "Outlook Signature Deployment Tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void emailAddressTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			bool isEnabled = emailAddressTextBox.Text.Length > 0;
			downloadYourSignatureNowButton.IsEnabled = isEnabled;
			editYourSignatureButton.IsEnabled = isEnabled;
			saveAndExitButton.IsEnabled = isEnabled;
		}

		private void editYourSignatureButton_Click(object sender, RoutedEventArgs e)
		{
			string url;
			if (!string.IsNullOrEmpty(DeploymentToolConfiguration.Current.Client))
			{
				SignatureValidationResult signatureValidationResult = DeploymentToolConfiguration.Current.Validate();
				if (signatureValidationResult?.IsSignatureSetup == true)
				{
					url = "https://www.signatures-portal.example/signatures/redir.php?email=" + Uri.EscapeDataString(emailAddressTextBox.Text);
				}
				else
				{
					url = "https://signatures-portal.example/sig.php/" + DeploymentToolConfiguration.Current.Client;
				}
			}
			else
			{
				url = "https://www.signatures-portal.example/signatures/redir.php?email=" + Uri.EscapeDataString(emailAddressTextBox.Text);
			}
			Process.Start(url);
		}

		private async void downloadYourSignatureNowButton_Click(object sender, RoutedEventArgs e)
		{
			DeploymentToolConfiguration.Current.EmailAddress = emailAddressTextBox.Text;
			SignatureValidationResult signatureValidationResult = DeploymentToolConfiguration.Current.Validate();
			if (signatureValidationResult == null)
			{
				try
				{
					UserSignatureDownloader userSignatureDownloader = new UserSignatureDownloader();
					userSignatureDownloader.DownloadSignature(emailAddressTextBox.Text, null);
					if (cloudSyncCheckBox.IsChecked == true)
					{
						CloudDeploymentMode cloudDeploymentMode = (CloudDeploymentMode)(cloudSyncComboBox.SelectedIndex + 1);
						if (cloudDeploymentMode == CloudDeploymentMode.Office365)
						{
							AzureAuthHelper azureAuthHelper = new AzureAuthHelper(this);
							AuthenticationResult authenticationResult;
							try
							{
								authenticationResult = await azureAuthHelper.Authenticate(true, false).ConfigureAwait(continueOnCapturedContext: true);
							}
							catch (MsalException ex)
							{
								authenticationResult = null;
								SentryHelper.CaptureHandledException(ex);
								MessageBox.Show("An error occurred while trying to push your signature to Office 365.\r\nDetails: " + ex.Message, "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
							bool pushToOffice365Succeeded;
							if (authenticationResult?.AccessToken != null)
							{
								Office365Service office365Service = new Office365Service(authenticationResult.AccessToken);
								pushToOffice365Succeeded = userSignatureDownloader.PushToCloudService(office365Service, emailAddressTextBox.Text, null);
								if (!pushToOffice365Succeeded)
								{
									AzureTokenCacheHelper.ClearCachedToken();
									try
									{
										authenticationResult = await azureAuthHelper.Authenticate(true, true).ConfigureAwait(continueOnCapturedContext: true);
										if (authenticationResult?.AccessToken != null)
										{
											pushToOffice365Succeeded = userSignatureDownloader.PushToCloudService(new Office365Service(authenticationResult.AccessToken), emailAddressTextBox.Text, null);
										}
									}
									catch (MsalException ex)
									{
										SentryHelper.CaptureHandledException(ex);
										MessageBox.Show("An error occurred while trying to push your signature to Office 365.\r\nDetails: " + ex.Message, "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
									}
								}
							}
							else
							{
								pushToOffice365Succeeded = false;
							}
							if (pushToOffice365Succeeded)
							{
								MessageBox.Show("Your signature was downloaded and pushed to Office 365 successfully.", "Download Your Signature", MessageBoxButton.OK, MessageBoxImage.Information);
							}
							else
							{
								MessageBox.Show("Could not save your signature to Office 365. Check that your Office 365 credentials were entered correctly and your Office 365 account is linked to this email address.", "Office 365 Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
						else if (cloudDeploymentMode == CloudDeploymentMode.GoogleApps)
						{
							GoogleAppsService googleAppsService = new GoogleAppsService();
							if (userSignatureDownloader.PushToCloudService(googleAppsService, emailAddressTextBox.Text, null))
							{
								MessageBox.Show("Your signature was downloaded and pushed to Google Apps successfully.", "Download Your Signature", MessageBoxButton.OK, MessageBoxImage.Information);
							}
							else
							{
								MessageBox.Show("Could not save your signature to Google Apps. Contact your administrator to confirm your Google Apps configuration is correct.", "Google Apps Signature Deployment Error", MessageBoxButton.OK, MessageBoxImage.Error);
							}
						}
					}
					else
					{
						MessageBox.Show("Your signature was downloaded successfully.", "Download Your Signature", MessageBoxButton.OK, MessageBoxImage.Information);
					}
					if (DeploymentToolConfiguration.Current.AllowUserToChooseReplyForwardSignature)
					{
						repliesForwardsCheckBox.Visibility = Visibility.Visible;
					}
					else
					{
						repliesForwardsCheckBox.Visibility = Visibility.Hidden;
					}
					repliesForwardsCheckBox.IsChecked = DeploymentToolConfiguration.Current.SetDefaultReplyForwardSignature;
				}
				catch (WebException ex)
				{
					MessageBox.Show("An error occurred while attempting to download signatures. Details: " + ex.Message, "Download All", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				catch (ProtocolViolationException ex)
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
				if (signatureValidationResult.IsSignatureSetup == false)
				{
					Process.Start("https://www.branding-portal.example/pages/signature-not-found.html");
				}
				MessageBox.Show("The Configuration changes cannot be saved until the following errors are corrected:\r\n" + signatureValidationResult.ErrorMessage, "Outlook Signature Deployment Tool", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void downloadAdditionalSignaturesButton_Click(object sender, RoutedEventArgs e)
		{
			DownloadAdditionalSignaturesWindow downloadAdditionalSignaturesWindow = new DownloadAdditionalSignaturesWindow();
			downloadAdditionalSignaturesWindow.Owner = this;
			downloadAdditionalSignaturesWindow.DefaultEmailAddress = emailAddressTextBox.Text;
			downloadAdditionalSignaturesWindow.TemporarySignatureName = DeploymentToolConfiguration.Current.TemporarySignatureName;
			downloadAdditionalSignaturesWindow.SecondaryEmailAddress = DeploymentToolConfiguration.Current.SecondaryEmailAddress;
			downloadAdditionalSignaturesWindow.SecondaryEmailAddressSignatureName = DeploymentToolConfiguration.Current.SecondaryEmailAddressSignatureName;
			downloadAdditionalSignaturesWindow.SecondaryEmailCloudDeploymentMode = DeploymentToolConfiguration.Current.SecondaryEmailCloudDeploymentMode;
			if (downloadAdditionalSignaturesWindow.ShowDialog() == true)
			{
				DeploymentToolConfiguration.Current.TemporarySignatureName = downloadAdditionalSignaturesWindow.TemporarySignatureName;
				DeploymentToolConfiguration.Current.SecondaryEmailAddress = downloadAdditionalSignaturesWindow.SecondaryEmailAddress;
				DeploymentToolConfiguration.Current.SecondaryEmailAddressSignatureName = downloadAdditionalSignaturesWindow.SecondaryEmailAddressSignatureName;
				DeploymentToolConfiguration.Current.SecondaryEmailCloudDeploymentMode = downloadAdditionalSignaturesWindow.SecondaryEmailCloudDeploymentMode;
				if (DeploymentToolConfiguration.Current.SecondaryEmailCloudDeploymentMode == CloudDeploymentMode.None)
				{
					DeploymentToolConfiguration.Current.SecondaryEmailLastOffice365SyncSucceeded = true;
				}
			}
		}

		private void timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			DownloadSignatures();
		}

		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			UserSignatureDownloader userSignatureDownloader = new UserSignatureDownloader();
			userSignatureDownloader.DownloadSignature(DeploymentToolConfiguration.Current.EmailAddress, null);
			if (!string.IsNullOrEmpty(DeploymentToolConfiguration.Current.SecondaryEmailAddress))
			{
				userSignatureDownloader.DownloadSignature(DeploymentToolConfiguration.Current.SecondaryEmailAddress, DeploymentToolConfiguration.Current.SecondaryEmailAddressSignatureName);
			}
			if (DeploymentToolConfiguration.Current.CloudDeploymentMode != CloudDeploymentMode.None)
			{
				ICloudEmailService cloudEmailService;
				if (DeploymentToolConfiguration.Current.CloudDeploymentMode == CloudDeploymentMode.Office365)
				{
					AzureAuthHelper authHelper = new AzureAuthHelper(this);
					try
					{
						AuthenticationResult authenticationResult = authHelper.Authenticate(false, false).GetAwaiter().GetResult();
						cloudEmailService = ((authenticationResult?.AccessToken != null) ? new Office365Service(authenticationResult.AccessToken) : null);
					}
					catch (MsalException)
					{
						cloudEmailService = null;
						SetOffice365ErrorVisibility(Visibility.Visible);
					}
				}
				else
				{
					cloudEmailService = new GoogleAppsService();
				}
				if (cloudEmailService != null && userSignatureDownloader.PushToCloudService(cloudEmailService, DeploymentToolConfiguration.Current.EmailAddress, null))
				{
					DeploymentToolConfiguration.Current.LastOffice365SyncSucceeded = true;
					SetOffice365ErrorVisibility(Visibility.Hidden);
				}
				else if (DeploymentToolConfiguration.Current.CloudDeploymentMode == CloudDeploymentMode.Office365)
				{
					DeploymentToolConfiguration.Current.LastOffice365SyncSucceeded = false;
					SetOffice365ErrorVisibility(Visibility.Visible);
				}
			}
			if (DeploymentToolConfiguration.Current.SecondaryEmailCloudDeploymentMode == CloudDeploymentMode.None)
			{
				return;
			}
			ICloudEmailService secondaryCloudEmailService;
			if (DeploymentToolConfiguration.Current.SecondaryEmailCloudDeploymentMode == CloudDeploymentMode.Office365)
			{
				AzureAuthHelper authHelper = new AzureAuthHelper(this);
				try
				{
					AuthenticationResult authenticationResult = authHelper.Authenticate(false, false).GetAwaiter().GetResult();
					secondaryCloudEmailService = ((authenticationResult?.AccessToken != null) ? new Office365Service(authenticationResult.AccessToken) : null);
				}
				catch (MsalException)
				{
					secondaryCloudEmailService = null;
				}
			}
			else
			{
				secondaryCloudEmailService = new GoogleAppsService();
			}
			if (secondaryCloudEmailService != null && userSignatureDownloader.PushToCloudService(secondaryCloudEmailService, DeploymentToolConfiguration.Current.SecondaryEmailAddress, DeploymentToolConfiguration.Current.SecondaryEmailAddressSignatureName))
			{
				DeploymentToolConfiguration.Current.SecondaryEmailLastOffice365SyncSucceeded = true;
			}
			else if (DeploymentToolConfiguration.Current.SecondaryEmailCloudDeploymentMode == CloudDeploymentMode.Office365)
			{
				DeploymentToolConfiguration.Current.SecondaryEmailLastOffice365SyncSucceeded = false;
			}
		}

		private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null && (e.Error is WebException || e.Error is ProtocolViolationException))
			{
				if (!InternetConnection.IsConnected && DeploymentToolConfiguration.Current.SetDefaultSignature)
				{
					UserSignatureDownloader userSignatureDownloader = new UserSignatureDownloader();
					userSignatureDownloader.SetDefaultSignatures(DeploymentToolConfiguration.Current.SetDefaultReplyForwardSignature);
				}
				if (e.Error is ProtocolViolationException)
				{
					SentryHelper.CaptureHandledException(e.Error);
				}
			}
			if (DeploymentToolConfiguration.Current.DisableImageBlocking)
			{
				UserSignatureDownloader.DisableOutlookImageBlocking();
			}
		}

		private void cloudSyncCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			UpdateOffice365ErrorVisibility();
		}

		private void cloudSyncCheckBox_Unchecked(object sender, RoutedEventArgs e)
		{
			UpdateOffice365ErrorVisibility();
		}

		private void cloudSyncComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateOffice365ErrorVisibility();
		}

		private void checkForUpdateHyperlink_Click(object sender, RoutedEventArgs e)
		{
			((App)Application.Current).AutoUpdateWindowsClient?.CheckForUpdate(this);
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Uri resourceLocator = new Uri("/SignatureDeploymentTool;component/mainwindow.xaml", UriKind.Relative);
				Application.LoadComponent(this, resourceLocator);
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				((MainWindow)target).Loaded += Window_Loaded;
				((MainWindow)target).Closing += Window_Closing;
				break;
			case 2:
				emailAddressLabel = (Label)target;
				break;
			case 3:
				emailAddressTextBox = (TextBox)target;
				emailAddressTextBox.TextChanged += emailAddressTextBox_TextChanged;
				break;
			case 4:
				editYourSignatureButton = (Button)target;
				editYourSignatureButton.Click += editYourSignatureButton_Click;
				break;
			case 5:
				downloadYourSignatureNowButton = (Button)target;
				downloadYourSignatureNowButton.Click += downloadYourSignatureNowButton_Click;
				break;
			case 6:
				downloadAdditionalSignaturesButton = (Button)target;
				downloadAdditionalSignaturesButton.Click += downloadAdditionalSignaturesButton_Click;
				break;
			case 7:
				downloadIntervalLabel = (Label)target;
				break;
			case 8:
				downloadIntervalIntegerUpDown = (Xceed.Wpf.Toolkit.IntegerUpDown)target;
				downloadIntervalIntegerUpDown.LostFocus += downloadIntervalIntegerUpDown_LostFocus;
				break;
			case 9:
				hoursLabel = (Label)target;
				break;
			case 10:
				emailAddressHelperLabel = (Label)target;
				break;
			case 11:
				repliesForwardsCheckBox = (CheckBox)target;
				break;
			case 12:
				cloudSyncCheckBox = (CheckBox)target;
				cloudSyncCheckBox.Checked += cloudSyncCheckBox_Checked;
				cloudSyncCheckBox.Unchecked += cloudSyncCheckBox_Unchecked;
				break;
			case 13:
				cloudSyncComboBox = (ComboBox)target;
				cloudSyncComboBox.SelectionChanged += cloudSyncComboBox_SelectionChanged;
				break;
			case 14:
				office365SignatureDownloadErrorLabel = (Label)target;
				break;
			case 15:
				checkForUpdatesCheckBox = (CheckBox)target;
				break;
			case 16:
				saveAndExitButton = (Button)target;
				saveAndExitButton.Click += saveAndExitButton_Click;
				break;
			case 17:
				cancelButton = (Button)target;
				cancelButton.Click += cancelButton_Click;
				break;
			case 18:
				versionNumberTextBlock = (TextBlock)target;
				break;
			case 19:
				checkForUpdateHyperlink = (TextBlock)target;
				break;
			case 20:
				((Hyperlink)target).Click += checkForUpdateHyperlink_Click;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}
	}
}
