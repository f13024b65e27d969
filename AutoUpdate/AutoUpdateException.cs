using System;

namespace FenleVik.SignatureAgent.AutoUpdate
{
    /// <summary>
    /// An update could not be checked for, downloaded or started; the message is for the user.
    /// </summary>
    public class AutoUpdateException : Exception
    {
        public AutoUpdateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
