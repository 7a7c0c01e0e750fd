using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a not supported error.
  /// </summary>
  public class SamlNotSupportedException : SamlException
  {
    /// <summary>
    /// SAML not supported exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlNotSupportedException(string message) : base(message) { }

    /// <summary>
    /// SAML not supported exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlNotSupportedException(string message, Exception innerException) : base(message, innerException) { }
  }
}
