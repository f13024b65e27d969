using System;

namespace FenleVik.SignatureAgent.BusinessLogic.SignatureDownload
{
    /// <summary>
    /// A signature could not be downloaded; the message is for the user.
    /// </summary>
    public class SignatureDownloadException : Exception
    {
        public SignatureDownloadException(string message)
            : base(message)
        {
        }
    }
}
