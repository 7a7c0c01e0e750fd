using System;

namespace ComponentSpace.SAML
{
    /// <summary>
    /// The SAMLException class is the base class of the exceptions the SAML library throws.
    /// </summary>
    public class SAMLException : ApplicationException
    {
        /// <summary>
        /// Initialize a new instance of the SAMLException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        public SAMLException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initialize a new instance of the SAMLException class.
        /// </summary>
        /// <param name="message">The error message.</param>
        /// <param name="innerException">The exception that caused this exception.</param>
        public SAMLException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
