namespace ComponentSpace.SAML
{
    /// <summary>
    /// The SAMLLicenseException class reports that the SAML library is not licensed.
    /// </summary>
    public class SAMLLicenseException : SAMLException
    {
        /// <summary>
        /// Initialize a new instance of the SAMLLicenseException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SAMLLicenseException(string message) : base(message)
        {
        }
    }
}
