using System;

namespace ComponentSpace.SAML
{
    /// <summary>
    /// The SAMLProtocolException class reports a failure to exchange SAML messages with a partner.
    /// </summary>
    public class SAMLProtocolException : SAMLException
    {
        /// <summary>
        /// Initialize a new instance of the SAMLProtocolException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this exception.</param>
        public SAMLProtocolException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
