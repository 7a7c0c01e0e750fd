using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a profile error.
  /// </summary>
  public class SamlProfileException : SamlException
  {
    /// <summary>
    /// SAML profile exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlProfileException(string message) : base(message) { }

    /// <summary>
    /// SAML profile exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlProfileException(string message, Exception innerException) : base(message, innerException) { }
  }
}
