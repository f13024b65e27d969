/*
 * Maps typed properties onto string entries of an AppConfiguration, and reads deployed switches
 * from appSettings. Each stored property uses its own name as the key through CallerMemberName, so
 * renaming a property loses its saved value. Getters parse the stored text and fall back to a
 * default when it is missing or unparsable; setters write invariant-culture text. Validate checks
 * an address's format, asks the signature portal whether a signature exists, and checks that
 * Google Apps can sign in when that mode is chosen.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using FenleVik.SignatureAgent.BusinessLogic.SignatureDownload;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// The agent's settings: what the user sets and the app records is kept in an AppConfiguration
    /// by SaveChanges; what an administrator deploys comes from the config file's appSettings.
    /// </summary>
    public class DeploymentToolConfiguration
    {
        private readonly AppConfiguration store;

        public DeploymentToolConfiguration(AppConfiguration store)
        {
            this.store = store;
        }

        public static DeploymentToolConfiguration Current { get; } = new DeploymentToolConfiguration(AppConfiguration.DefaultInstance);

        public string EmailAddress { get => Get(); set => Set(value); }

        /// <summary>
        /// A missing or non-numeric value reads as 24 hours.
        /// </summary>
        public int DownloadIntervalHours { get => int.TryParse(Get(), out int hours) ? hours : 24; set => Set(value); }

        public bool SetDefaultReplyForwardSignature { get => GetBool(false); set => Set(value); }

        /// <summary>
        /// Set stores the member name, such as Office365; a missing or unparsable entry reads as
        /// None.
        /// </summary>
        public CloudDeploymentMode CloudDeploymentMode { get => GetMode(); set => Set(value); }

        /// <summary>
        /// Defaults to true when unset, unlike SetDefaultReplyForwardSignature.
        /// </summary>
        public bool EnableAutoUpdate { get => GetBool(true); set => Set(value); }

        public string TemporarySignatureName { get => Get(); set => Set(value); }

        public string SecondaryEmailAddress { get => Get(); set => Set(value); }

        public string SecondaryEmailAddressSignatureName { get => Get(); set => Set(value); }

        public CloudDeploymentMode SecondaryEmailCloudDeploymentMode { get => GetMode(); set => Set(value); }

        public bool LastOffice365SyncSucceeded { get => GetBool(true); set => Set(value); }

        public bool SecondaryEmailLastOffice365SyncSucceeded { get => GetBool(true); set => Set(value); }

        /// <summary>
        /// UTC time before which no update is offered.
        /// </summary>
        public DateTime? DeferUpdatesUntil { get => GetTime(); set => Set(value); }

        /// <summary>
        /// UTC time of the last download of the primary signature.
        /// </summary>
        public DateTime? LastDownloadTime { get => GetTime(); set => Set(value); }

        public string Client => Setting(nameof(Client));

        /// <summary>
        /// True only when the appSettings value parses as true; a missing value or any other text
        /// means false.
        /// </summary>
        public bool AllowUserToChooseReplyForwardSignature => IsSet(nameof(AllowUserToChooseReplyForwardSignature));

        public bool SetDefaultSignature => IsSet(nameof(SetDefaultSignature));

        public bool DisableImageBlocking => IsSet(nameof(DisableImageBlocking));

        internal static string Setting(string key) => ConfigurationManager.AppSettings[key];

        private static bool IsSet(string key) => bool.TryParse(Setting(key), out bool value) && value;

        public void SaveChanges()
        {
            store.Save();
        }

        /// <summary>
        /// Null when the settings can be saved; otherwise the problems with the address and sync mode.
        /// </summary>
        public SignatureValidationResult Validate()
        {
            return Validate(EmailAddress, CloudDeploymentMode);
        }

        /// <summary>
        /// Validate's rules for the other address and its sync mode; a null address has nothing to check.
        /// </summary>
        public static SignatureValidationResult ValidateSecondarySignatures(string emailAddress, CloudDeploymentMode cloudDeploymentMode)
        {
            return emailAddress == null ? null : Validate(emailAddress, cloudDeploymentMode);
        }

        private static SignatureValidationResult Validate(string emailAddress, CloudDeploymentMode cloudDeploymentMode)
        {
            var errors = new List<string>();
            bool? isSignatureSetup = null;
            // Only the first failing address check is reported, and the portal is asked only about
            // a well-formed address.
            if (string.IsNullOrWhiteSpace(emailAddress))
                errors.Add("An email address is required.");
            else if (!Regex.IsMatch(emailAddress, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                errors.Add(emailAddress + " is not a valid email address.");
            else
            {
                try
                {
                    // Fetch turns the portal's 404 into false. Other web failures are caught below
                    // and leave isSignatureSetup null.
                    isSignatureSetup = UserSignatureDownloader.IsSignatureSetup(emailAddress);
                    if (isSignatureSetup == false)
                        errors.Add("No signature has been set up for " + emailAddress + " on the signature portal.");
                }
                catch (Exception ex) when (ex is WebException || ex is ProtocolViolationException)
                {
                    errors.Add("The signature portal could not be reached. " + ex.Message);
                }
            }
            // Checked regardless of the address result, so both kinds of message can appear
            // together.
            if (cloudDeploymentMode == CloudDeploymentMode.GoogleApps && !GoogleAppsConfiguration.Current.IsGoogleAppsAuthInfoAvailable)
                errors.Add("Google Apps is not available: no Google Apps service account has been configured.");

            // Messages are joined with CRLF. IsSignatureSetup stays null unless the portal gave an
            // answer.
            return errors.Count == 0 ? null : new SignatureValidationResult { ErrorMessage = string.Join("\r\n", errors), IsSignatureSetup = isSignatureSetup };
        }

        private string Get([CallerMemberName] string name = null) => store[name];

        private bool GetBool(bool defaultValue, [CallerMemberName] string name = null) => bool.TryParse(store[name], out bool value) ? value : defaultValue;

        private CloudDeploymentMode GetMode([CallerMemberName] string name = null) => Enum.TryParse(store[name], out CloudDeploymentMode mode) ? mode : CloudDeploymentMode.None;

        private DateTime? GetTime([CallerMemberName] string name = null)
        {
            // RoundtripKind keeps the UTC kind carried by the round-trip "o" text that Set writes,
            // so the value compares correctly with DateTime.UtcNow.
            return DateTime.TryParse(store[name], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime time) ? time : (DateTime?)null;
        }

        private void Set(object value, [CallerMemberName] string name = null)
        {
            // DateTime uses the round-trip "o" format; bools become True or False and numbers are
            // written without culture separators, so the getters parse them back. Null clears the
            // entry.
            store[name] = value == null ? null : value is DateTime time ? time.ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
