#region Using directives

using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

#endregion

namespace ComponentSpace.Saml2.Certificates;

/// <summary>
/// Cached certificate loader.
/// </summary>
public class CachedCertificateLoader : AbstractCachedCertificateLoader
{
  /// <summary>
  /// Initializes a new instance of the <see cref="CachedCertificateLoader" /> class.
  /// </summary>
  /// <param name="configuration">The configuration.</param>
  /// <param name="certificateCacheOptions">The certificate cache options.</param>
  /// <param name="memoryCache">The memory cache.</param>
  /// <param name="loggerFactory">The logger factory.</param>
  public CachedCertificateLoader(
    IConfiguration configuration,
    IOptionsMonitor<CertificateCacheOptions> certificateCacheOptions,
    IMemoryCache memoryCache,
    ILoggerFactory loggerFactory)
    : base(new CertificateLoader(configuration, loggerFactory), certificateCacheOptions, memoryCache, loggerFactory)
  {
  }
}
