using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a protocol error.
  /// </summary>
  public class SamlProtocolException : SamlException
  {
    /// <summary>
    /// SAML protocol exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlProtocolException(string message) : base(message) { }

    /// <summary>
    /// SAML protocol exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlProtocolException(string message, Exception innerException) : base(message, innerException) { }
  }
}
