using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a configuration error.
  /// </summary>
  public class SamlConfigurationException : SamlException
  {
    /// <summary>
    /// SAML configuration exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlConfigurationException(string message) : base(message) { }

    /// <summary>
    /// SAML configuration exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlConfigurationException(string message, Exception innerException) : base(message, innerException) { }
  }
}
