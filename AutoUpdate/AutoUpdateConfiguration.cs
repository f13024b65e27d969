using System;
using System.Configuration;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    /// <summary>
    /// The update settings of the config file.
    /// </summary>
    public class AutoUpdateConfiguration
    {
        public static AutoUpdateConfiguration Current { get; } = new AutoUpdateConfiguration();

        /// <summary>
        /// Whether users see the update options; without them updates install without asking.
        /// </summary>
        public bool ShowOptions => bool.TryParse(ConfigurationManager.AppSettings["ShowUpdateOptions"], out bool showOptions) && showOptions;

        public Uri UpdateServiceUrl => new Uri(ConfigurationManager.AppSettings["UpdateServiceUrl"]);
    }
}
