namespace FenleVik.SignatureAgent.BusinessLogic
{
    /// <summary>
    /// The problems that keep settings from being saved, one on each line of ErrorMessage.
    /// </summary>
    public class SignatureValidationResult
    {
        public string ErrorMessage { get; set; }

        /// <summary>
        /// False when the signature portal has no signature for the address, null when it wasn't asked.
        /// </summary>
        public bool? IsSignatureSetup { get; set; }
    }
}
