using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// A base class for exceptions raised by component methods.
  /// </summary>
  public class SamlException : Exception
  {
    /// <summary>
    /// SAML exception. 
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlException(string message) : base(message) { }

    /// <summary>
    /// SAML exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlException(string message, Exception innerException) : base(message, innerException) { }
  }
}
