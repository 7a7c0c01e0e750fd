using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a invalid certificate error.
  /// </summary>
  public class SamlInvalidCertificateException : SamlCertificateException
  {
    /// <summary>
    /// SAML invalid certificate exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlInvalidCertificateException(string message) : base(message) { }

    /// <summary>
    /// SAML invalid certificate exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlInvalidCertificateException(string message, Exception innerException) : base(message, innerException) { }
  }
}
