using System;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;

namespace FenleVik.SignatureAgent.BusinessLogic.SignatureDownload
{
    /// <summary>
    /// Downloads the signatures set up on the signature portal into Outlook's Signatures folder,
    /// makes the primary one Outlook's default and pushes signatures to cloud mailboxes.
    /// </summary>
    public class UserSignatureDownloader
    {
        private const string MailSettingsKey = @"Software\Microsoft\Office\16.0\Common\MailSettings";

        private const string OutlookMailOptionsKey = @"Software\Microsoft\Office\16.0\Outlook\Options\Mail";

        private const string ZoneMapDomainsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains";

        private const int TrustedSitesZone = 2;

        private static DeploymentToolConfiguration Configuration => DeploymentToolConfiguration.Current;

        private static string PrimarySignatureName => DeploymentToolConfiguration.Setting("SignatureName");

        private static string SignaturesFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Signatures");

        /// <summary>
        /// Saves the address's signature as the Outlook signature signatureName, or as the primary
        /// signature when it is null.
        /// </summary>
        public void DownloadSignature(string emailAddress, string signatureName = null)
        {
            string html = Fetch(emailAddress, "htm");
            string text = html == null ? null : Fetch(emailAddress, "txt");
            if (html == null || text == null)
                throw new SignatureDownloadException("No signature has been set up for " + emailAddress + ". Set it up on the signature portal, then download it again.");

            string name = signatureName ?? PrimarySignatureName;
            Directory.CreateDirectory(SignaturesFolder);
            File.WriteAllText(Path.Combine(SignaturesFolder, name + ".htm"), html);
            File.WriteAllText(Path.Combine(SignaturesFolder, name + ".txt"), text);

            if (signatureName == null)
            {
                Configuration.LastDownloadTime = DateTime.UtcNow;
                if (Configuration.SetDefaultSignature)
                    SetDefaultSignatures(Configuration.SetDefaultReplyForwardSignature);
            }
        }

        /// <summary>
        /// True when an address is set and the download interval has passed since the last download.
        /// </summary>
        public bool CanDownload()
        {
            DateTime? lastDownloadTime = Configuration.LastDownloadTime;
            return !string.IsNullOrEmpty(Configuration.EmailAddress)
                && (lastDownloadTime == null || DateTime.UtcNow - lastDownloadTime.Value >= TimeSpan.FromHours(Configuration.DownloadIntervalHours));
        }

        /// <summary>
        /// Makes the primary signature Outlook's default for new messages, and for replies and
        /// forwards when replyForward is true.
        /// </summary>
        public void SetDefaultSignatures(bool replyForward)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MailSettingsKey))
            {
                key.SetValue("NewSignature", PrimarySignatureName);
                if (replyForward)
                    key.SetValue("ReplySignature", PrimarySignatureName);
                else
                    key.DeleteValue("ReplySignature", false);
            }
        }

        /// <summary>
        /// Puts the host of the signatures' images into the Trusted sites zone, so that Outlook shows them.
        /// </summary>
        public static void TrustStationeryCentralImages()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ZoneMapDomainsKey + @"\" + DeploymentToolConfiguration.Setting("SignatureImagesHost")))
                key.SetValue("https", TrustedSitesZone, RegistryValueKind.DWord);
        }

        public static void DisableOutlookImageBlocking()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(OutlookMailOptionsKey))
                key.SetValue("BlockExtContent", 0, RegistryValueKind.DWord);
        }

        /// <summary>
        /// Hands the address's signature from the portal to the service; false when the portal or
        /// the service fails.
        /// </summary>
        public bool PushToCloudService(ICloudEmailService service, string emailAddress, string signatureName)
        {
            try
            {
                string html = Fetch(emailAddress, "htm");
                return html != null && service.SetSignature(emailAddress, html);
            }
            catch (Exception ex)
            {
                Tracing.TraceError("Unable to push the signature {0} of {1}. {2}", signatureName, emailAddress, ex);
                return false;
            }
        }

        internal static bool IsSignatureSetup(string emailAddress)
        {
            return Fetch(emailAddress, "htm") != null;
        }

        /// <summary>
        /// The address's signature in the given form from the portal, or null when it has none.
        /// </summary>
        private static string Fetch(string emailAddress, string extension)
        {
            var address = new Uri(new Uri(DeploymentToolConfiguration.Setting("SignaturePortalUrl")), Uri.EscapeDataString(emailAddress) + "." + extension);
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                try
                {
                    return client.DownloadString(address);
                }
                catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
                {
                    return null;
                }
            }
        }
    }
}
