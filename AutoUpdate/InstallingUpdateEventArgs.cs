using System;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    /// <summary>
    /// Raised before Windows Installer starts; handlers may add to its command line.
    /// </summary>
    public class InstallingUpdateEventArgs : EventArgs
    {
        public string InstallerArguments { get; set; }
    }
}
