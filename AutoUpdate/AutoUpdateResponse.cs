using System;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    /// <summary>
    /// The update service's answer: the latest version and where its installer is.
    /// </summary>
    public class AutoUpdateResponse
    {
        public Version LatestVersion { get; set; }

        public Uri DownloadUrl { get; set; }

        public bool IsUpdateAvailable => LatestVersion > AppInformation.Version;

        public bool IsDowngradeRequired => LatestVersion < AppInformation.Version;
    }
}
