using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised when there was a license error.
  /// </summary>
  public class SamlLicenseException : SamlException
  {
    internal SamlLicenseException(string message) : base(message) { }

    internal SamlLicenseException(string message, Exception innerException) : base(message, innerException) { }
  }
}
