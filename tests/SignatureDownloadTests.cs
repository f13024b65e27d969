/*
 * Tests that UserSignatureDownloader saves portal signatures as Outlook signature files and sets
 * Outlook's new-message and reply defaults in the registry. It must refuse an address without a
 * signature and decide from the interval and the last download time when another download is due.
 * It must also write the registry values that trust the signature images and unblock external
 * content. The tests share DeploymentToolConfiguration.Current, so settings that one test changes
 * are seen by the next.
 */
using System;
using System.IO;
using FenleVik.SignatureAgent.BusinessLogic;
using FenleVik.SignatureAgent.BusinessLogic.SignatureDownload;
using Microsoft.Win32;
using Xunit;
using static FenleVik.SignatureAgent.Tests.TestEnvironment;

namespace FenleVik.SignatureAgent.Tests
{
    public class SignatureDownloadTests
    {
        private readonly DeploymentToolConfiguration configuration = DeploymentToolConfiguration.Current;

        private readonly UserSignatureDownloader downloader = new UserSignatureDownloader();

        [Fact]
        public void DownloadSignature_SavesBothFormsAndMakesThePrimarySignatureOutlooksDefault()
        {
            configuration.SetDefaultReplyForwardSignature = true;

            downloader.DownloadSignature(Ada);
            // Without a name, the primary signature goes under the default name checked below. The
            // second address is saved under the name given.
            downloader.DownloadSignature(Grace, "Grace");

            Assert.Equal(File.ReadAllText(StubData("signatures/" + Ada + ".htm")), File.ReadAllText(OutlookSignature("FenleVik Signature.htm")));
            Assert.Equal(File.ReadAllText(StubData("signatures/" + Ada + ".txt")), File.ReadAllText(OutlookSignature("FenleVik Signature.txt")));
            Assert.Equal(File.ReadAllText(StubData("signatures/" + Grace + ".htm")), File.ReadAllText(OutlookSignature("Grace.htm")));
            Assert.Equal(File.ReadAllText(StubData("signatures/" + Grace + ".txt")), File.ReadAllText(OutlookSignature("Grace.txt")));
            // Under Office 16.0, MailSettings holds the signature names Outlook uses for new
            // messages and for replies.
            using (RegistryKey mailSettings = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Common\MailSettings"))
            {
                Assert.Equal("FenleVik Signature", mailSettings.GetValue("NewSignature"));
                Assert.Equal("FenleVik Signature", mailSettings.GetValue("ReplySignature"));

                // Passing false clears the reply default and keeps the new-message default.
                downloader.SetDefaultSignatures(false);

                Assert.Equal("FenleVik Signature", mailSettings.GetValue("NewSignature"));
                Assert.Null(mailSettings.GetValue("ReplySignature"));
            }
        }

        [Fact]
        public void DownloadSignature_OfAnAddressWithoutASignature_WritesNothing()
        {
            // The exception names the address, and neither a .htm nor a .txt file is left behind.
            var exception = Assert.Throws<SignatureDownloadException>(() => downloader.DownloadSignature(Nobody, "Nobody"));

            Assert.Contains(Nobody, exception.Message);
            Assert.False(File.Exists(OutlookSignature("Nobody.htm")));
            Assert.False(File.Exists(OutlookSignature("Nobody.txt")));
        }

        [Fact]
        public void CanDownload_OnceTheIntervalHasPassedSinceTheLastDownload()
        {
            configuration.EmailAddress = Ada;
            configuration.DownloadIntervalHours = 24;

            // With no last download, a download is due, and right after one it isn't. 25 hours
            // back is past the 24-hour interval, so one is due again. Without an address, no
            // download is due.
            configuration.LastDownloadTime = null;
            Assert.True(downloader.CanDownload());
            downloader.DownloadSignature(Ada);
            Assert.False(downloader.CanDownload());
            configuration.LastDownloadTime = DateTime.UtcNow.AddHours(-25);
            Assert.True(downloader.CanDownload());
            configuration.EmailAddress = null;
            Assert.False(downloader.CanDownload());
        }

        [Fact]
        public void TrustingTheImagesAndUnblockingThem_LeaveTheirRegistryValues()
        {
            UserSignatureDownloader.TrustStationeryCentralImages();
            UserSignatureDownloader.DisableOutlookImageBlocking();

            // In the ZoneMap, value 2 puts the image host's https scheme in the trusted-sites
            // zone. A BlockExtContent value of 0 turns off Outlook's blocking of external content.
            using (RegistryKey domain = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\images.signatures-portal.example"))
                Assert.Equal(2, domain.GetValue("https"));
            using (RegistryKey mailOptions = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office\16.0\Outlook\Options\Mail"))
                Assert.Equal(0, mailOptions.GetValue("BlockExtContent"));
        }
    }
}
