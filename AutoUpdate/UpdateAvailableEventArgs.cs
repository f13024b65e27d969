/*
 * Carries the service's answer when a background check finds a different version.
 */
using System;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    public class UpdateAvailableEventArgs : EventArgs
    {
        public AutoUpdateResponse AutoUpdateResponse { get; set; }
    }
}
