using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a serialization error.
  /// </summary>
  public class SamlSerializationException : SamlException
  {
    /// <summary>
    /// SAML serialization exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlSerializationException(string message) : base(message) { }

    /// <summary>
    /// SAML serialization exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlSerializationException(string message, Exception innerException) : base(message, innerException) { }
  }
}
