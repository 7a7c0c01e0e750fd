using ComponentSpace.Saml2.Protocols;
using System;

namespace ComponentSpace.Saml2.Exceptions
{
  /// <summary>
  /// An exception raised for an error SAML status.
  /// </summary>
  public class SamlErrorStatusException : SamlException
  {
    private Status status;

    /// <summary>
    /// SAML error status exception.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="status">The error status.</param>
    public SamlErrorStatusException(string message, Status status) : base(message)
    {
      this.status = status;
    }

    /// <summary>
    /// SAML error status exception.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="status">The error status.</param>
    /// <param name="innerException">The inner exception.</param>
    public SamlErrorStatusException(string message, Status status, Exception innerException) : base(message, innerException)
    {
      this.status = status;
    }

    /// <summary>
    /// The status.
    /// </summary>
    public Status Status
    {
      get { return status; }
    }
  }
}
