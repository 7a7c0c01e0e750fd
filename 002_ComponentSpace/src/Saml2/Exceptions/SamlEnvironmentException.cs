using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was an environment error.
  /// </summary>
  public class SamlEnvironmentException : SamlException
  {
    /// <summary>
    /// SAML environment exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlEnvironmentException(string message) : base(message) { }

    /// <summary>
    /// SAML environment exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlEnvironmentException(string message, Exception innerException) : base(message, innerException) { }
  }
}
