namespace ComponentSpace.Saml2.Certificates;

/// <summary>
/// Certificate cache options.
/// </summary>
public class CertificateCacheOptions
{
  /// <summary>
  /// Gets or sets the cache expiration for X509 certificates.
  /// </summary>
  /// <value>
  /// The cache expiration for X509 certificates.
  /// </value>
  public TimeSpan SlidingCertificateExpiration { get; set; } = new TimeSpan(0, 60, 0);
}
