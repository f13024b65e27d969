/*
 * Sends exceptions to Sentry through one RavenClient, created on first use from the SentryDsn
 * setting in appSettings.
 */
using System;
using SharpRaven;
using SharpRaven.Data;

namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// Reports exceptions to Sentry, at the DSN that the config file names.
    /// </summary>
    public static class SentryHelper
    {
        private static readonly Lazy<RavenClient> Client = new Lazy<RavenClient>(() => new RavenClient(DeploymentToolConfiguration.Setting("SentryDsn")));

        /// <summary>
        /// Handled exceptions go at Error level and unhandled ones at Fatal, so Sentry keeps the
        /// two apart.
        /// </summary>
        public static void CaptureHandledException(Exception exception)
        {
            Client.Value.Capture(new SentryEvent(exception) { Level = ErrorLevel.Error });
        }

        public static void CaptureUnhandledException(Exception exception)
        {
            Client.Value.Capture(new SentryEvent(exception) { Level = ErrorLevel.Fatal });
        }
    }
}
