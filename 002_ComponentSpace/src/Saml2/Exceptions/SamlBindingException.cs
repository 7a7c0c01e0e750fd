using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a binding error.
  /// </summary>
  public class SamlBindingException : SamlException
  {
    /// <summary>
    /// SAML binding exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlBindingException(string message) : base(message) { }

    /// <summary>
    /// SAML binding exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlBindingException(string message, Exception innerException) : base(message, innerException) { }
  }
}
