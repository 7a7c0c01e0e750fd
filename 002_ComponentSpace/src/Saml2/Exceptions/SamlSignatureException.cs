using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a signature error.
  /// </summary>
  public class SamlSignatureException : SamlException
  {
    /// <summary>
    /// SAML signature exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlSignatureException(string message): base(message) { }

    /// <summary>
    /// SAML signature exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlSignatureException(string message, Exception innerException) : base(message, innerException) { }
  }
}
