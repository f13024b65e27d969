/*
 * Starts the signature agent, reads its command-line switches, and then either looks up the user's
 * email address or acts on an address already stored in DeploymentToolConfiguration. The static
 * constructor builds one shared MSAL public client with a serialized token cache before any
 * instance code runs. With no stored address, DetectEmailAddress runs on a worker thread, queries
 * Active Directory, stores the address and always raises EmailAddressDetectionComplete. In
 * run-once mode that event shuts the app down on the UI thread. With a stored address, the app
 * calls TrustStationeryCentralImages and may download the signature. It then either exits in
 * run-once mode or starts background update checks that pass the address to the installer.
 */
using System;
using System.Threading;
using System.Windows;
using System.Linq;
using FenleVik.SignatureAgent.AutoUpdate;
using FenleVik.SignatureAgent.BusinessLogic;
using FenleVik.SignatureAgent.BusinessLogic.SignatureDownload;
using System.Runtime.InteropServices;
using Microsoft.Identity.Client;

namespace FenleVik.SignatureAgent.SignatureDeploymentTool
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// Set once in the static constructor, so every part of the app shares the same MSAL client
        /// and token cache.
        /// </summary>
        public static IPublicClientApplication ClientApp { get; }

        private const string AzureApplicationId = "00000000-0000-0000-0000-000000000000";
        private const string AzureApplicationTenant = "common";

        static App()
        {
            var clientApp = PublicClientApplicationBuilder
                .Create(AzureApplicationId)
                .WithAuthority(AzureCloudInstance.AzurePublic, AzureApplicationTenant)
                .Build();

            // Hooks the cache serialization before the client is published, so every token request
            // made through ClientApp uses the serialized cache.
            AzureTokenCacheHelper.EnableSerialization(clientApp.UserTokenCache);

            ClientApp = clientApp;
        }

        /// <summary>
        /// Occurs when [email address detection complete].
        /// </summary>
        public event EventHandler EmailAddressDetectionComplete;

        /// <summary>
        /// Gets or sets a value indicating whether [load in background].
        /// </summary>
        /// <value>
        /// <c>true</c> if [load in background]; otherwise, <c>false</c>.
        /// </value>
        public bool LoadInBackground { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [load invisible].
        /// </summary>
        /// <value>
        /// <c>true</c> if load invisible; otherwise, <c>false</c>.
        /// </value>
        public bool LoadInvisible { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application was started in run once mode.
        /// </summary>
        private bool RunOnce { get; set; }

        /// <summary>
        /// Gets the auto update client
        /// </summary>
        public AutoUpdateWindowsClient AutoUpdateWindowsClient { get; private set; }

        /// <summary>
        /// Raises the <see cref="E:EmailAddressDetectionComplete" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected void OnEmailAddressDetectionComplete(EventArgs e)
        {
            // The null check covers the case with no subscribers; handlers run on the thread that
            // calls this, which is the detection worker thread.
            if(EmailAddressDetectionComplete != null)
                EmailAddressDetectionComplete(this, e);
        }

        /// <summary>
        /// Detects the email address.
        /// </summary>
        private void DetectEmailAddress()
        {
            try
            {
                // Looks up the current Windows user name; a COMException from the lookup is caught
                // below, and other exception types leave this method after the finally block has
                // run.
                string emailAddress = ActiveDirectory.GetDefaultEmailAddress(Environment.UserName);

                // A null or empty result stores nothing and only writes a trace error, so the
                // configured address stays empty.
                if (!string.IsNullOrEmpty(emailAddress))
                {
                    DeploymentToolConfiguration.Current.EmailAddress = emailAddress;

                    UserSignatureDownloader userSignatureDownloader = new UserSignatureDownloader();

                    // In run-once mode the signature is downloaded straight away on this worker
                    // thread; otherwise only the address is stored.
                    if (RunOnce)
                    {
                        try
                        {
                            userSignatureDownloader.DownloadSignature(emailAddress);
                        }
                        catch (Exception ex)
                        {
                            string errorMessage = "Unable to download your signature. " + ex.Message;

                            Tracing.TraceError(errorMessage);
                            
                            // The invisible switch suppresses the message box, but the error is
                            // still traced.
                            if (!LoadInvisible)
                                MessageBox.Show(errorMessage, "FenleVik Signature Agent", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    Tracing.TraceError("No email address was set, and an email address could not be retrieved from Active Directory for the user {0}.", Environment.UserName);
                }
            }
            catch (COMException ex)
            {
                Tracing.TraceWarning("No email address was set, and an email address could not be retrieved from Active Directory for the user {0}.\r\nException details: {1}", Environment.UserName, ex);
                SentryHelper.CaptureHandledException(ex);
            }
            finally
            {
                // Runs on success, on a missing address and on a COMException, so the run-once
                // shutdown handler is always reached in those cases.
                OnEmailAddressDetectionComplete(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the Startup event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="StartupEventArgs"/> instance containing the event data.</param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // if the background switch is detected, load the window hidden and don't show
            // or allow the addition of the email address
            if (e.Args.Contains("/background", StringComparer.InvariantCultureIgnoreCase))
                LoadInBackground = true;

            // if the invisible switch is used, don't show any messages
            if (e.Args.Contains("/invisible", StringComparer.InvariantCultureIgnoreCase))
                LoadInvisible = true;

            // if the run once mode was used, set it
            if (e.Args.Contains("/runonce", StringComparer.InvariantCultureIgnoreCase))
                RunOnce = true;

            // if the user has already specified his email address, load the dialog
            // but don't set the username (this will allow changing the email address)
            if (string.IsNullOrEmpty(DeploymentToolConfiguration.Current.EmailAddress))
            {
                // Subscribed before the thread starts, so the handler is attached before the event
                // can be raised.
                if (RunOnce)
                    EmailAddressDetectionComplete += App_EmailAddressDetectionComplete;

                Thread detectEmailAddressThread = new Thread(DetectEmailAddress);
                detectEmailAddressThread.Start();   

                // For interactive starts, blocks the UI thread for one second so detection gets a
                // head start before startup continues.
                if (!LoadInBackground && !LoadInvisible)
                    Thread.Sleep(1000);
            }
            else
            {
                // ensure we trust stationerycentral's images
                UserSignatureDownloader.TrustStationeryCentralImages();

                // set the default signatures
                UserSignatureDownloader userSignatureDownloader = new UserSignatureDownloader();
                // Only run-once mode downloads here; in normal mode this branch sets no signatures
                // itself.
                if (RunOnce)
                {
                    try
                    {
                        userSignatureDownloader.DownloadSignature(DeploymentToolConfiguration.Current.EmailAddress);
                    }
                    catch (Exception ex)
                    {
                        if (!LoadInvisible)
                            MessageBox.Show("Unable to download your signature. " + ex.Message, "FenleVik Signature Agent", MessageBoxButton.OK, MessageBoxImage.Error);

                        // These two steps run only when the download throws: default signatures
                        // are set only if there is no internet connection and the configuration
                        // asks for them, and image blocking is turned off whenever
                        // DisableImageBlocking is set.
                        if (!InternetConnection.IsConnected && DeploymentToolConfiguration.Current.SetDefaultSignature)
                            userSignatureDownloader.SetDefaultSignatures(DeploymentToolConfiguration.Current.SetDefaultReplyForwardSignature);

                        if (DeploymentToolConfiguration.Current.DisableImageBlocking)
                            UserSignatureDownloader.DisableOutlookImageBlocking();
                    }
                }

                // Automatic updates start only on this path, that is, when an address was already
                // stored and the app is not in run-once mode.
                if (RunOnce)
                    Application.Current.Shutdown();
                else
                {
                    // start the automatic updates
                    AutoUpdateWindowsClient = new AutoUpdateWindowsClient();
                    if (DeploymentToolConfiguration.Current.EnableAutoUpdate)
                    {
                        // The update client is always created, but the background check and
                        // installer hook are used only when EnableAutoUpdate is set.
                        AutoUpdateWindowsClient.AutoUpdateClient.CheckForUpdateBackground();
                        AutoUpdateWindowsClient.AutoUpdateClient.InstallingUpdate += AutoUpdateClient_InstallingUpdate;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the stored address to the installer command line and backs up the settings before
        /// an update is installed.
        /// </summary>
        private void AutoUpdateClient_InstallingUpdate(object sender, InstallingUpdateEventArgs e)
        {
            // install/upgrade with the email address specified
            string emailAddress = (DeploymentToolConfiguration.Current.EmailAddress ?? string.Empty).Replace("\"", "\"\"");
            // Doubled quotes keep the value inside the quoted argument: a stored address of a"b
            // becomes EMAILADDRESS="a""b"; a null address gives EMAILADDRESS="".
            e.InstallerArguments += " EMAILADDRESS=\"" + emailAddress + "\"";

            // backup the settings before the update
            AppConfiguration.DefaultInstance.BackupBeforeUpdate();
        }

        /// <summary>
        /// Handles the DispatcherUnhandledException event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DispatcherUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Reports the exception passed in through SentryHelper; e.Handled is not changed here.
            SentryHelper.CaptureUnhandledException(e.Exception);
        }

        /// <summary>
        /// Shutdown the app when the email address detection is complete.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void App_EmailAddressDetectionComplete(object sender, EventArgs e)
        {
            // Raised from the detection thread, so Dispatcher.Invoke runs Shutdown on the UI
            // thread and blocks that worker until it returns.
            if (RunOnce)
            {
                Action shutdownAction = Application.Current.Shutdown;
                Dispatcher.Invoke(shutdownAction);
            }
        }
    }
}
