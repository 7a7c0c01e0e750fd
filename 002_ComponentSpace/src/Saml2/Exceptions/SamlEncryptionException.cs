using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was an encryption error.
  /// </summary>
  public class SamlEncryptionException : SamlException
  {
    /// <summary>
    /// SAML encryption exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlEncryptionException(string message) : base(message) { }

    /// <summary>
    /// SAML encryption exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlEncryptionException(string message, Exception innerException) : base(message, innerException) { }
  }
}
