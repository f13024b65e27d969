namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// A cloud mailbox service that a signature is pushed to.
    /// </summary>
    public interface ICloudEmailService
    {
        /// <summary>
        /// Sets the signature of the mailbox; true only when the service stored it.
        /// </summary>
        bool SetSignature(string emailAddress, string htmlSignature);
    }
}
