/*
 * Asks an XML update service for the latest version, downloads that version's installer to the
 * temp folder and runs msiexec on it. The calls go in order: GetUpdateInfo keeps its parsed answer
 * in updateInfo, which DownloadUpdate reuses, and DownloadUpdate stores the file path that
 * LaunchInstaller needs. Each check or download replaces the shared CancellationTokenSource, and
 * Cancel acts on whichever source is current. A timer can repeat the check in the background.
 * Events are posted to SynchronizationContext when one is set, and otherwise raised on the calling
 * thread.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    /// <summary>
    /// Asks the update service for the latest version, downloads its installer and starts Windows
    /// Installer on it. Events go through SynchronizationContext when it is set.
    /// </summary>
    public class AutoUpdateClient
    {
        private static readonly TimeSpan BackgroundCheckInterval = TimeSpan.FromHours(4);

        private static readonly HttpClient HttpClient = new HttpClient();

        private CancellationTokenSource cancellation = new CancellationTokenSource();

        /// <summary>
        /// Last successful answer of GetUpdateInfo. DownloadUpdate only asks the service itself
        /// while this is still null.
        /// </summary>
        private AutoUpdateResponse updateInfo;

        /// <summary>
        /// Null until a download has completed.
        /// </summary>
        private string installerPath;

        // Held so that the background checks' timer is not collected.
        private Timer backgroundCheckTimer;

        public event EventHandler<UpdateAvailableEventArgs> UpdateAvailable;

        public event EventHandler<InstallingUpdateEventArgs> InstallingUpdate;

        public event ProgressChangedEventHandler DownloadProgressChanged;

        public SynchronizationContext SynchronizationContext { get; set; }

        public bool IsCancelled => cancellation.IsCancellationRequested;

        public async Task<AutoUpdateResponse> GetUpdateInfo()
        {
            // Each call gets a fresh source, so a Cancel aimed at an earlier operation does not
            // affect this one.
            cancellation = new CancellationTokenSource();
            try
            {
                Uri serviceUrl = AutoUpdateConfiguration.Current.UpdateServiceUrl;
                using (HttpResponseMessage response = await HttpClient.GetAsync(serviceUrl, cancellation.Token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    XElement update = XElement.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    // The download address may be relative and is resolved against the service
                    // address. For example, files/setup.msi against a service path of
                    // /update/check becomes /update/files/setup.msi on the same host.
                    return updateInfo = new AutoUpdateResponse
                    {
                        LatestVersion = new Version((string)update.Element("LatestVersion")),
                        DownloadUrl = new Uri(serviceUrl, (string)update.Element("DownloadUrl"))
                    };
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is XmlException || ex is ArgumentException || ex is FormatException)
            {
                // A missing LatestVersion element casts to a null string, and new Version rejects
                // it with an ArgumentNullException, which is an ArgumentException. All of these
                // failures reach the caller as one AutoUpdateException.
                throw new AutoUpdateException("The update service could not be reached. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Downloads the installer into a temporary file, reporting 100 only once the file is complete.
        /// </summary>
        public async Task DownloadUpdate()
        {
            AutoUpdateResponse update = updateInfo ?? await GetUpdateInfo().ConfigureAwait(false);
            // Created after GetUpdateInfo, which replaces the source itself, so that a Cancel
            // during the transfer reaches this token.
            cancellation = new CancellationTokenSource();
            // Named after the last path segment of the URL, so .../files/setup.msi is saved as
            // setup.msi in the temp folder. File.Create overwrites any earlier file of that name.
            string path = Path.Combine(Path.GetTempPath(), Path.GetFileName(update.DownloadUrl.LocalPath));
            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed in
                // chunks rather than buffered whole.
                using (HttpResponseMessage response = await HttpClient.GetAsync(update.DownloadUrl, HttpCompletionOption.ResponseHeadersRead, cancellation.Token).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    // Zero when the server sends no length; no progress is then reported until the
                    // final 100.
                    long length = response.Content.Headers.ContentLength ?? 0;
                    using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    using (FileStream target = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long received = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, cancellation.Token).ConfigureAwait(false)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read, cancellation.Token).ConfigureAwait(false);
                            received += read;
                            // Capped at 99 so that 100 means the file is finished and closed. For
                            // example, 40,000 of 80,000 bytes reports 50.
                            if (length > 0)
                                ReportProgress((int)Math.Min(99, received * 100 / length));
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (IsCancelled)
            {
                // Only a user Cancel ends quietly, with no path stored and no 100 reported. An
                // HttpClient timeout is also an OperationCanceledException, but IsCancelled is
                // false then, so it falls through to the next clause.
                return;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is IOException)
            {
                throw new AutoUpdateException("The update could not be downloaded. " + ex.Message, ex);
            }
            // Set only after both streams are disposed, so LaunchInstaller never gets a file that
            // is still being written.
            installerPath = path;
            ReportProgress(100);
        }

        public void Cancel()
        {
            cancellation.Cancel();
        }

        /// <summary>
        /// Starts Windows Installer on the downloaded package, after InstallingUpdate.
        /// </summary>
        public void LaunchInstaller(bool isDowngrade)
        {
            // /i installs the package. REINSTALLMODE=amus reinstalls all files regardless of
            // version and rewrites the registry entries and shortcuts, which lets an older package
            // replace a newer one.
            var e = new InstallingUpdateEventArgs { InstallerArguments = "/i \"" + installerPath + "\"" + (isDowngrade ? " REINSTALLMODE=amus" : string.Empty) };
            // Raised synchronously before the start, so any change a handler makes to
            // InstallerArguments is what msiexec receives.
            InstallingUpdate?.Invoke(this, e);
            try
            {
                Process.Start(new ProcessStartInfo("msiexec.exe", e.InstallerArguments) { UseShellExecute = false });
            }
            catch (Win32Exception ex)
            {
                throw new AutoUpdateException("The installer could not be started. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Checks now and then every few hours, raising UpdateAvailable when there is an update or a downgrade.
        /// </summary>
        public void CheckForUpdateBackground()
        {
            // A due time of zero runs the first check at once; later checks follow every four
            // hours.
            backgroundCheckTimer = new Timer(CheckInBackground, null, TimeSpan.Zero, BackgroundCheckInterval);
        }

        /// <summary>
        /// Only AutoUpdateException is caught here; GetUpdateInfo wraps the expected network and
        /// parse failures into it.
        /// </summary>
        private async void CheckInBackground(object state)
        {
            try
            {
                AutoUpdateResponse response = await GetUpdateInfo().ConfigureAwait(false);
                // Equal versions raise nothing.
                if (response.IsUpdateAvailable || response.IsDowngradeRequired)
                    Raise(() => UpdateAvailable?.Invoke(this, new UpdateAvailableEventArgs { AutoUpdateResponse = response }));
            }
            catch (AutoUpdateException ex)
            {
                Trace.TraceWarning("The background check for updates failed. {0}", ex);
            }
        }

        private void ReportProgress(int percentage)
        {
            Raise(() => DownloadProgressChanged?.Invoke(this, new ProgressChangedEventArgs(percentage, null)));
        }

        private void Raise(Action raise)
        {
            // Without a context, handlers run on the raising thread, which for timer callbacks and
            // ConfigureAwait(false) continuations is a thread-pool thread.
            if (SynchronizationContext == null)
                raise();
            else
                SynchronizationContext.Post(state => raise(), null);
        }
    }
}
