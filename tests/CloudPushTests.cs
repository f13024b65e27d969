/*
 * Tests UserSignatureDownloader.PushToCloudService with Office 365, through EWS, and with Google
 * Apps, through Gmail's send-as setting. A push must return false when the server refuses the
 * credential or the mailbox, and also when the portal has no signature for the address. The
 * servers write each signature they accept to the data folder's mailboxes directory, and the tests
 * compare that file with the portal's copy.
 */
using System.IO;
using FenleVik.SignatureAgent.BusinessLogic;
using FenleVik.SignatureAgent.BusinessLogic.SignatureDownload;
using Xunit;
using static FenleVik.SignatureAgent.Tests.TestEnvironment;

namespace FenleVik.SignatureAgent.Tests
{
    public class CloudPushTests
    {
        private readonly UserSignatureDownloader downloader = new UserSignatureDownloader();

        [Fact]
        public void PushToOffice365_SetsTheMailboxSignatureOnlyWithATokenForThatMailbox()
        {
            // Deleting the earlier copy first means the file compared below can only come from
            // this push.
            File.Delete(StubData("mailboxes/" + Ada + ".htm"));

            Assert.True(downloader.PushToCloudService(new Office365Service("ews-token-ada"), Ada, null));
            Assert.Equal(File.ReadAllText(StubData("signatures/" + Ada + ".htm")), File.ReadAllText(StubData("mailboxes/" + Ada + ".htm")));

            Assert.False(downloader.PushToCloudService(new Office365Service("unknown-token"), Ada, null));
            // This is a known token used for a mailbox it may not change. The push fails, and no
            // file is written for that mailbox.
            Assert.False(downloader.PushToCloudService(new Office365Service("ews-token-ada"), Grace, "Grace"));
            Assert.False(File.Exists(StubData("mailboxes/" + Grace + ".htm")));
        }

        [Fact]
        public void PushToGoogleApps_SetsTheSendAsSignatureOnlyOfAUserTheServiceAccountMayActAs()
        {
            File.Delete(StubData("mailboxes/" + Ada + ".htm"));

            Assert.True(downloader.PushToCloudService(new GoogleAppsService(), Ada, null));
            Assert.Equal(File.ReadAllText(StubData("signatures/" + Ada + ".htm")), File.ReadAllText(StubData("mailboxes/" + Ada + ".htm")));

            // The service account may not act as this user, so no token is issued and nothing is
            // kept.
            Assert.False(downloader.PushToCloudService(new GoogleAppsService(), Grace, null));
            Assert.False(File.Exists(StubData("mailboxes/" + Grace + ".htm")));
        }

        [Fact]
        public void PushToCloudService_OfAnAddressWithoutASignature_ReturnsFalse()
        {
            Assert.False(downloader.PushToCloudService(new Office365Service("ews-token-ada"), Nobody, null));
        }
    }
}
