using System;
using System.IO;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// The Google Apps settings of the config file: the service-account key that GoogleAppsService
    /// signs in with (its token_uri names the token endpoint) and the Gmail API's address.
    /// </summary>
    public class GoogleAppsConfiguration
    {
        public static GoogleAppsConfiguration Current { get; } = new GoogleAppsConfiguration();

        public string KeyFilePath
        {
            get
            {
                string keyFile = DeploymentToolConfiguration.Setting("GoogleServiceAccountKeyFile");
                return string.IsNullOrEmpty(keyFile) ? null : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, keyFile);
            }
        }

        public string GmailApiUrl => DeploymentToolConfiguration.Setting("GmailApiUrl");

        public bool IsGoogleAppsAuthInfoAvailable => KeyFilePath != null && File.Exists(KeyFilePath);
    }
}
