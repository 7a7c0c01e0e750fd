using System;

namespace ComponentSpace.SAML
{
    /// <summary>
    /// The SAMLSerializationException class reports XML that is not the expected SAML element or cannot be converted.
    /// </summary>
    public class SAMLSerializationException : SAMLException
    {
        /// <summary>
        /// Initialize a new instance of the SAMLSerializationException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SAMLSerializationException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initialize a new instance of the SAMLSerializationException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this exception.</param>
        public SAMLSerializationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
