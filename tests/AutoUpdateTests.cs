/*
 * Tests AutoUpdateClient against the running update service. The tests cover reading the latest
 * version, downloading the installer with progress reports, getting AutoUpdateException when the
 * service can't be reached, and raising UpdateAvailable from a background check through the
 * client's SynchronizationContext. Each test gets a fresh client. The unreachable case runs in an
 * AppDomain of its own that has another UpdateServiceUrl.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using FenleVik.SignatureAgent.AutoUpdate;
using Xunit;
using static FenleVik.SignatureAgent.Tests.TestEnvironment;

namespace FenleVik.SignatureAgent.Tests
{
    public class AutoUpdateTests
    {
        private readonly AutoUpdateClient client = new AutoUpdateClient();

        [Fact]
        public async Task GetUpdateInfo_ReadsTheLatestVersionFromTheUpdateService()
        {
            AutoUpdateResponse response = await client.GetUpdateInfo();

            // update.xml on the service is expected to announce version 99, so an update is
            // offered and no downgrade is needed.
            Assert.Equal(new Version(99, 0, 0, 0), response.LatestVersion);
            Assert.True(response.IsUpdateAvailable);
            Assert.False(response.IsDowngradeRequired);
        }

        [Fact]
        public async Task DownloadUpdate_Reports100WithTheWholeInstallerOnDisk_ThenLaunchesIt()
        {
            var progress = new List<int>();
            byte[] installerAtLaunch = null;
            Exception launchError = null;
            // The installer path is taken from the /i "…" argument, and the file is read at the
            // moment InstallingUpdate fires.
            client.InstallingUpdate += (sender, e) => installerAtLaunch = File.ReadAllBytes(Regex.Match(e.InstallerArguments, "^/i \"(.+)\"$").Groups[1].Value);
            client.DownloadProgressChanged += (sender, e) =>
            {
                progress.Add(e.ProgressPercentage);
                // The launch is attempted from inside the 100% report. This shows the whole
                // installer is on disk by then. The AutoUpdateException expected here is caught by
                // Record.Exception, so it is kept for the assertion instead of escaping into the
                // download.
                if (e.ProgressPercentage == 100)
                    launchError = Record.Exception(() => client.LaunchInstaller(false));
            };

            await client.DownloadUpdate();

            // More than two reports shows that progress was reported during the download and not
            // only at its ends. Every report before the last must stay below 100.
            Assert.True(progress.Count > 2);
            Assert.All(progress.Take(progress.Count - 1), percentage => Assert.InRange(percentage, 0, 99));
            Assert.Equal(100, progress.Last());
            Assert.Equal(File.ReadAllBytes(StubData("updates/SignatureDeploymentTool.msi")), installerAtLaunch);
            Assert.IsType<AutoUpdateException>(launchError);
        }

        [Fact]
        public void AnUnreachableUpdateService_GivesAutoUpdateException()
        {
            // Only the exception type's name comes back, because a string can cross the AppDomain
            // boundary.
            string thrown = OtherAppSetting.Run("UpdateServiceUrl", "http://127.0.0.1:1/updates/update.xml",
                () => Record.ExceptionAsync(() => new AutoUpdateClient().GetUpdateInfo()).GetAwaiter().GetResult()?.GetType().Name);

            Assert.Equal(nameof(AutoUpdateException), thrown);
        }

        [Fact]
        public async Task CheckForUpdateBackground_RaisesUpdateAvailableThroughTheSynchronizationContext()
        {
            var context = new RecordingSynchronizationContext();
            var raised = new TaskCompletionSource<bool>();
            client.SynchronizationContext = context;
            // The task completes with true only when the handler runs inside Post and the response
            // names major version 99.
            client.UpdateAvailable += (sender, e) => raised.TrySetResult(context.Posting && e.AutoUpdateResponse.LatestVersion.Major == 99);

            client.CheckForUpdateBackground();

            // The wait is capped at 30 seconds, so a missing event fails the test instead of
            // hanging it.
            Assert.Same(raised.Task, await Task.WhenAny(raised.Task, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.True(await raised.Task);
        }

        private sealed class RecordingSynchronizationContext : SynchronizationContext
        {
            public bool Posting { get; private set; }

            /// <summary>
            /// Runs the callback at once on the calling thread. Posting is true only while the
            /// callback runs, so a handler can tell that it was reached through Post.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state)
            {
                Posting = true;
                d(state);
                Posting = false;
            }
        }
    }
}
