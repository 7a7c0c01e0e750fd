#region Using directives

using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

#endregion

namespace ComponentSpace.Saml2.Certificates;

/// <summary>
/// Abstract cached certificate loader.
/// </summary>
public abstract class AbstractCachedCertificateLoader : ICertificateLoader
{
  #region Constructors and Destructors

  /// <summary>
  /// Initializes a new instance of the <see cref="AbstractCachedCertificateLoader" /> class.
  /// </summary>
  /// <param name="certificateLoader">The certificate loader.</param>
  /// <param name="certificateCacheOptions">The certificate cache options.</param>
  /// <param name="memoryCache">The memory cache.</param>
  /// <param name="loggerFactory">The logger factory.</param>
  public AbstractCachedCertificateLoader(
    ICertificateLoader certificateLoader,
    IOptionsMonitor<CertificateCacheOptions> certificateCacheOptions,
    IMemoryCache memoryCache,
    ILoggerFactory loggerFactory)
  {
    logger = loggerFactory.CreateLogger<AbstractCachedCertificateLoader>();
    this.certificateLoader = certificateLoader;
    this.certificateCacheOptions = certificateCacheOptions.CurrentValue;
    this.memoryCache = memoryCache;
  }

  #endregion

  #region ICertificateLoader Members

  /// <summary>
  /// Loads the X.509 certificate from the bytes.
  /// </summary>
  /// <param name="certificateBytes">The certificate bytes.</param>
  /// <param name="certificatePassword">The certificate password.</param>
  /// <returns>The X.509 certificate.</returns>
  public virtual Task<X509Certificate2> LoadCertificateFromBytesAsync(byte[] certificateBytes, string certificatePassword = null)
  {
    return certificateLoader.LoadCertificateFromBytesAsync(certificateBytes, certificatePassword);
  }

  /// <summary>
  /// Loads the X.509 certificate from the string.
  /// </summary>
  /// <param name="certificateString">The certificate string.</param>
  /// <param name="certificatePassword">The certificate password.</param>
  /// <returns>The X.509 certificate.</returns>
  public virtual async Task<X509Certificate2> LoadCertificateFromStringAsync(string certificateString, string certificatePassword = null)
  {
    string key = CreateCertificateStringKey(certificateString);

    X509Certificate2 x509Certificate = await GetCachedCertificateAsync(key);

    if (x509Certificate == null)
    {
      x509Certificate = await certificateLoader.LoadCertificateFromStringAsync(certificateString, certificatePassword);
      AddCertificateToCache(key, x509Certificate);
    }

    return x509Certificate;
  }

  /// <summary>
  /// Loads the X.509 certificate from the named file.
  /// </summary>
  /// <param name="certificateFile">The certificate file.</param>
  /// <param name="certificatePassword">The certificate password.</param>
  /// <returns>The X.509 certificate.</returns>
  public virtual async Task<X509Certificate2> LoadCertificateFromFileAsync(string certificateFile, string certificatePassword = null)
  {
    string key = CreateFileNameKey(certificateFile);

    X509Certificate2 x509Certificate = await GetCachedCertificateAsync(key);

    if (x509Certificate == null)
    {
      x509Certificate = await certificateLoader.LoadCertificateFromFileAsync(certificateFile, certificatePassword);
      AddCertificateToCache(key, x509Certificate);
    }

    return x509Certificate;
  }

  /// <summary>
  /// Loads the X.509 certificate from the specified store.
  /// </summary>
  /// <param name="storeName">The store name.</param>
  /// <param name="storeLocation">The store location.</param>
  /// <param name="findType">The find type.</param>
  /// <param name="findValue">The find value.</param>
  /// <returns>The X.509 certificate.</returns>
  public virtual async Task<X509Certificate2> LoadCertificateFromStoreAsync(string storeName, StoreLocation storeLocation, X509FindType findType, object findValue)
  {
    string key = CreateCertificateStoreKey(storeName, storeLocation, findType, findValue);

    X509Certificate2 x509Certificate = await GetCachedCertificateAsync(key);

    if (x509Certificate == null)
    {
      x509Certificate = await certificateLoader.LoadCertificateFromStoreAsync(storeName, storeLocation, findType, findValue);
      AddCertificateToCache(key, x509Certificate);
    }

    return x509Certificate;
  }

  /// <summary>
  /// Loads the X.509 certificate from the key.
  /// </summary>
  /// <param name="certificateKey">The certificate key.</param>
  /// <returns>The X.509 certificate.</returns>
  public virtual async Task<X509Certificate2> LoadCertificateFromKeyAsync(string certificateKey)
  {
    string key = CreateCertificateKeyKey(certificateKey);

    X509Certificate2 x509Certificate = await GetCachedCertificateAsync(key);

    if (x509Certificate == null)
    {
      x509Certificate = await certificateLoader.LoadCertificateFromKeyAsync(certificateKey);
      AddCertificateToCache(key, x509Certificate);
    }

    return x509Certificate;
  }

  #endregion

  #region Specific Implementation

  /// <summary>
  /// Creates the certificate string cache key.
  /// </summary>
  /// <param name="certificateString">The certificate string.</param>
  /// <returns>The string.</returns>
  private static string CreateCertificateStringKey(string certificateString)
  {
    return "saml-cert-string=" + certificateString;
  }

  /// <summary>
  /// Creates the file name cache key.
  /// </summary>
  /// <param name="fileName">Name of the file.</param>
  /// <returns>The string.</returns>
  private static string CreateFileNameKey(string fileName)
  {
    return "saml-cert-fileName=" + fileName;
  }

  /// <summary>
  /// Creates the certificate store cache key.
  /// </summary>
  /// <param name="storeName">The store name.</param>
  /// <param name="storeLocation">The store location.</param>
  /// <param name="findType">The find type.</param>
  /// <param name="findValue">The find value.</param>
  /// <returns>The string.</returns>
  private static string CreateCertificateStoreKey(string storeName, StoreLocation storeLocation, X509FindType findType, object findValue)
  {
    return $"{keyPrefix}-store={storeName}+location={storeLocation}+type={findType}+value={findValue}";
  }

  /// <summary>
  /// Creates the certificate key cache key.
  /// </summary>
  /// <param name="certificateKey">The certificate key.</param>
  /// <returns>The string.</returns>
  private static string CreateCertificateKeyKey(string certificateKey)
  {
    return "saml-cert-key=" + certificateKey;
  }

  /// <summary>
  /// Gets the cached certificate.
  /// </summary>
  /// <param name="key">The key.</param>
  /// <returns>The certificate, if present in the cache; otherwise <see langword="null" />.</returns>
  private async Task<X509Certificate2> GetCachedCertificateAsync(string key)
  {
    try
    {
      // Attempt to get the certificate from the cache.
      byte[] certificateBytes = memoryCache.Get<byte[]>(key);

      if (certificateBytes != null)
      {
        // Decode the certificate bytes.
        X509Certificate2 x509Certificate = await LoadCertificateFromBytesAsync(certificateBytes);
        logger.LogDebug($"The X.509 certificate with subject name {x509Certificate.Subject}, serial number {x509Certificate.SerialNumber} and thumbprint {x509Certificate.Thumbprint} has been retrieved from the cache.");

        return x509Certificate;
      }
    }
    catch (Exception exception)
    {
      // Failed to get the certificate from the cache.
      logger.LogDebug(exception, "The cached X.509 certificate is being discarded as it failed to load.");
      memoryCache.Remove(key);
    }

    return null;
  }

  /// <summary>
  /// Adds the certificate to the cache.
  /// </summary>
  /// <param name="key">The key.</param>
  /// <param name="x509Certificate">The X.509 certificate.</param>
  private bool AddCertificateToCache(string key, X509Certificate2 x509Certificate)
  {
    try
    {
      // Add the certificate bytes to the cache.
      var certificateBytes = x509Certificate.Export(X509ContentType.Pfx);
      memoryCache.Set(key, certificateBytes, new MemoryCacheEntryOptions { SlidingExpiration = certificateCacheOptions.SlidingCertificateExpiration });
      logger.LogDebug($"The X.509 certificate with subject name {x509Certificate.Subject}, serial number {x509Certificate.SerialNumber} and thumbprint {x509Certificate.Thumbprint} has been cached.");

      return true;
    }
    catch (Exception)
    {
      // Failed to export the certificate.
      logger.LogDebug($"The X.509 certificate with subject name {x509Certificate.Subject}, serial number {x509Certificate.SerialNumber} and thumbprint {x509Certificate.Thumbprint} couldn't be exported and won't be cached.");
      return false;
    }
  }

  #endregion

  #region Constants

  private const string keyPrefix = "saml-cert";

  #endregion

  #region Fields

  private readonly ILogger<AbstractCachedCertificateLoader> logger;
  private readonly ICertificateLoader certificateLoader;
  private readonly CertificateCacheOptions certificateCacheOptions;
  private readonly IMemoryCache memoryCache;

  #endregion
}
