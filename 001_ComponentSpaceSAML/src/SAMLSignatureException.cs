namespace ComponentSpace.SAML
{
    /// <summary>
    /// The SAMLSignatureException class reports a failure to generate or verify an XML digital signature.
    /// </summary>
    public class SAMLSignatureException : SAMLException
    {
        /// <summary>
        /// Initialize a new instance of the SAMLSignatureException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SAMLSignatureException(string message) : base(message)
        {
        }
    }
}
