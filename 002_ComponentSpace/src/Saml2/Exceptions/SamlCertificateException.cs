using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a certificate error.
  /// </summary>
  public class SamlCertificateException : SamlException
  {
    /// <summary>
    /// SAML certificate exception.
    /// </summary>
    /// <param name="message">The message.</param>
    public SamlCertificateException(string message) : base(message) { }

    /// <summary>
    /// SAML certificate exception.
    /// </summary>
    /// <param name="message">The message.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlCertificateException(string message, Exception innerException) : base(message, innerException) { }
  }
}
