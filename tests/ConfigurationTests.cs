/*
 * Tests that DeploymentToolConfiguration survives a save and a later start, that it falls back to
 * the pre-update backup, and how it validates addresses. Every test class instance gets a new
 * settings file in the temp folder, so one test can't read another's saves. Validation asks the
 * signature portal on the local servers whether an address has a signature.
 */
using System;
using System.IO;
using FenleVik.SignatureAgent.BusinessLogic;
using Xunit;
using static FenleVik.SignatureAgent.Tests.TestEnvironment;

namespace FenleVik.SignatureAgent.Tests
{
    public class ConfigurationTests
    {
        private readonly string settingsFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");

        [Fact]
        public void SaveChanges_KeepsTheSettingsForTheNextStart()
        {
            // The kind is Utc, so the last assertion shows that the save keeps the kind as well as
            // the value.
            var deferUntil = new DateTime(2027, 1, 2, 9, 0, 0, DateTimeKind.Utc);
            new DeploymentToolConfiguration(new AppConfiguration(settingsFile))
            {
                EmailAddress = Ada,
                DownloadIntervalHours = 6,
                CloudDeploymentMode = CloudDeploymentMode.GoogleApps,
                LastOffice365SyncSucceeded = false,
                DeferUpdatesUntil = deferUntil
            }.SaveChanges();

            // A fresh configuration over the same file plays the part of the next start.
            var nextStart = new DeploymentToolConfiguration(new AppConfiguration(settingsFile));

            Assert.Equal(Ada, nextStart.EmailAddress);
            Assert.Equal(6, nextStart.DownloadIntervalHours);
            Assert.Equal(CloudDeploymentMode.GoogleApps, nextStart.CloudDeploymentMode);
            Assert.False(nextStart.LastOffice365SyncSucceeded);
            Assert.Equal(deferUntil, nextStart.DeferUpdatesUntil);
            Assert.Equal(DateTimeKind.Utc, nextStart.DeferUpdatesUntil.Value.Kind);
        }

        [Fact]
        public void AStartWithoutASettingsFile_ReadsTheBackupMadeBeforeAnUpdate()
        {
            new DeploymentToolConfiguration(new AppConfiguration(settingsFile)) { EmailAddress = Ada }.SaveChanges();
            // The backup is made while the file still exists. After the delete, the address can
            // only be read from that backup.
            new AppConfiguration(settingsFile).BackupBeforeUpdate();
            File.Delete(settingsFile);

            Assert.Equal(Ada, new DeploymentToolConfiguration(new AppConfiguration(settingsFile)).EmailAddress);
        }

        /// <summary>
        /// A null error means Validate has nothing to report. Otherwise the message must contain
        /// the error text, and IsSignatureSetup must be false only for the address that the portal
        /// has no signature for.
        /// </summary>
        [Theory]
        [InlineData(Ada, CloudDeploymentMode.Office365, null, null)]
        [InlineData(Ada, CloudDeploymentMode.GoogleApps, null, null)]
        [InlineData("", CloudDeploymentMode.None, "An email address is required.", null)]
        [InlineData("ada.fenlevik.example", CloudDeploymentMode.None, "is not a valid email address", null)]
        [InlineData(Nobody, CloudDeploymentMode.None, "No signature has been set up for " + Nobody, false)]
        public void Validate_AsksThePortalForTheAddressesSignature(string emailAddress, CloudDeploymentMode mode, string error, bool? isSignatureSetup)
        {
            var configuration = new DeploymentToolConfiguration(new AppConfiguration(settingsFile)) { EmailAddress = emailAddress, CloudDeploymentMode = mode };

            SignatureValidationResult result = configuration.Validate();

            // Validate returns null when nothing stops the save, so result and error must be null
            // together.
            Assert.Equal(error == null, result == null);
            if (result != null)
            {
                Assert.Contains(error, result.ErrorMessage);
                Assert.Equal(isSignatureSetup, result.IsSignatureSetup);
            }
        }

        [Fact]
        public void ValidateSecondarySignatures_ChecksTheOtherAddressAndItsSyncMode()
        {
            // A missing other address, or an address that has a signature combined with Office 365
            // mode, is expected to give null.
            Assert.Null(DeploymentToolConfiguration.ValidateSecondarySignatures(null, CloudDeploymentMode.LocalComputerSyncOnly));
            Assert.Null(DeploymentToolConfiguration.ValidateSecondarySignatures(Grace, CloudDeploymentMode.Office365));
            Assert.False(DeploymentToolConfiguration.ValidateSecondarySignatures(Nobody, CloudDeploymentMode.None).IsSignatureSetup);

            // The key file setting points to a file that doesn't exist. Both problems are then
            // reported, one per line, joined by CRLF, with the address problem first.
            string errors = OtherAppSetting.Run("GoogleServiceAccountKeyFile", "missing-key.json",
                () => DeploymentToolConfiguration.ValidateSecondarySignatures("grace", CloudDeploymentMode.GoogleApps).ErrorMessage);

            Assert.Equal("grace is not a valid email address.\r\nGoogle Apps is not available: no Google Apps service account has been configured.", errors);
        }

        [Fact]
        public void Validate_ReportsAnUnreachablePortalWithoutThrowing()
        {
            string result = OtherAppSetting.Run("SignaturePortalUrl", "http://127.0.0.1:1/signatures/", () =>
            {
                SignatureValidationResult validation = DeploymentToolConfiguration.ValidateSecondarySignatures(Ada, CloudDeploymentMode.None);
                // A null IsSignatureSetup concatenates as an empty string, so the result then
                // starts with ": ".
                return validation.IsSignatureSetup + ": " + validation.ErrorMessage;
            });

            Assert.StartsWith(": The signature portal could not be reached.", result);
        }
    }
}
