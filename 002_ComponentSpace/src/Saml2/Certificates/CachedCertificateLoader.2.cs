/*
 * Wraps another certificate loader with an in-memory dictionary, so each source is loaded once and
 * later calls get back the same X509Certificate2 instance. Each of the four load methods builds a
 * string key from its arguments and checks the dictionary under a lock. On a miss it calls the
 * wrapped loader, stores the result and logs it. All four methods and Clear share the one
 * dictionary and lock on it, so only one lookup or load runs at a time.
 */
namespace ComponentSpace.SAML2.Certificates
{
  using System.Collections.Generic;
  using System.Security.Cryptography.X509Certificates;
  using ComponentSpace.SAML2.Utility;

  /// <summary>
  /// This class provides a cache of X.509 certificates.
  /// </summary>
  public class CachedCertificateLoader : ICachedCertificateLoader
  {
    /// <summary>
    /// Does the real loading on a cache miss; set once in the constructor.
    /// </summary>
    private ICertificateLoader certificateLoader;
    /// <summary>
    /// Also serves as the lock object, so every read and write of it happens inside
    /// lock(x509Certificates).
    /// </summary>
    private IDictionary<string, X509Certificate2> x509Certificates = new Dictionary<string, X509Certificate2>();

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="certificateLoader">The certificate loader.</param>
    public CachedCertificateLoader(ICertificateLoader certificateLoader)
    {
      this.certificateLoader = certificateLoader;
    }

    /// <summary>
    /// Used by the string and configuration-key loads; a hash code of 12345 gives "hashCode=12345".
    /// </summary>
    private static string CreateKey(int hashCode)
    {
      return string.Format("hashCode={0}", hashCode);
    }

    /// <summary>
    /// The name is used exactly as passed, so a relative and an absolute path to the same file make
    /// separate entries.
    /// </summary>
    private static string CreateKey(string fileName)
    {
      return string.Format("fileName={0}", fileName);
    }

    /// <summary>
    /// Formats findValue with its ToString; CurrentUser, "My", FindByThumbprint and "AB12" give
    /// "location=CurrentUser+name=My+type=FindByThumbprint+value=AB12".
    /// </summary>
    private static string CreateKey(StoreLocation storeLocation, string storeName, X509FindType findType, object findValue)
    {
      return string.Format("location={0}+name={1}+type={2}+value={3}",
        storeLocation, storeName, findType, findValue);
    }

    /// <summary>
    /// Load a X.509 certificate from a string.
    /// </summary>
    /// <param name="certificateString">The X.509 certificate as a string.</param>
    /// <param name="certificatePassword">The certificate password.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromString(string certificateString, string certificatePassword)
    {
      X509Certificate2 x509Certificate;
      // Equal strings give equal hash codes and so share an entry; a null certificateString throws
      // here, before the lock is taken.
      string key = CreateKey(certificateString.GetHashCode());

      // The wrapped loader runs inside the lock, so a second caller with the same key waits and
      // then finds the entry instead of loading again.
      lock (x509Certificates)
      {
        if (x509Certificates.ContainsKey(key))
        {
          x509Certificate = x509Certificates[key];

          Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been retrieved from the cache.",
            x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

          return x509Certificate;
        }

        // If this throws, the store below is skipped, the lock is released and the exception
        // reaches the caller with nothing cached.
        x509Certificate = certificateLoader.LoadCertificateFromString(certificateString, certificatePassword);

        // Only cache successfully loaded certificates.
        x509Certificates[key] = x509Certificate;
      }

      // Reached only on a miss, after the lock has been released.
      Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been cached.",
        x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

      return x509Certificate;
    }

    /// <summary>
    /// Load a X.509 certificate from a configuration key.
    /// </summary>
    /// <param name="certificateKey">The configuration key.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromKey(string certificateKey)
    {
      X509Certificate2 x509Certificate;
      // Keyed on the configuration key name, not on the setting's value, so a changed setting is
      // picked up only after Clear.
      string key = CreateKey(certificateKey.GetHashCode());

      lock (x509Certificates)
      {
        if (x509Certificates.ContainsKey(key))
        {
          x509Certificate = x509Certificates[key];

          Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been retrieved from the cache.",
            x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

          return x509Certificate;
        }

        x509Certificate = certificateLoader.LoadCertificateFromKey(certificateKey);

        // Only cache successfully loaded certificates.
        x509Certificates[key] = x509Certificate;
      }

      Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been cached.",
        x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

      return x509Certificate;
    }

    /// <summary>
    /// Load a X.509 certificate from a file.
    /// </summary>
    /// <param name="certificateFile">The file.</param>
    /// <param name="certificatePassword">The certificate password.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromFile(string certificateFile, string certificatePassword)
    {
      X509Certificate2 x509Certificate;
      string key = CreateKey(certificateFile);

      lock (x509Certificates)
      {
        if (x509Certificates.ContainsKey(key))
        {
          x509Certificate = x509Certificates[key];

          Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been retrieved from the cache.",
            x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

          return x509Certificate;
        }

        x509Certificate = certificateLoader.LoadCertificateFromFile(certificateFile, certificatePassword);

        // Only cache successfully loaded certificates.
        x509Certificates[key] = x509Certificate;
      }

      Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been cached.",
        x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

      return x509Certificate;
    }

    /// <summary>
    /// Load a X.509 certificate from a store.
    /// </summary>
    /// <param name="storeLocation">The store location.</param>
    /// <param name="storeName">The store name.</param>
    /// <param name="findType">The find type.</param>
    /// <param name="findValue">The find value.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromStore(StoreLocation storeLocation, string storeName, X509FindType findType, object findValue)
    {
      X509Certificate2 x509Certificate;
      // All four search arguments form the key, so changing any one of them, such as the store
      // location, causes a fresh store search.
      string key = CreateKey(storeLocation, storeName, findType, findValue);

      lock (x509Certificates)
      {
        if (x509Certificates.ContainsKey(key))
        {
          x509Certificate = x509Certificates[key];

          Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been retrieved from the cache.",
            x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

          return x509Certificate;
        }

        x509Certificate = certificateLoader.LoadCertificateFromStore(storeLocation, storeName, findType, findValue);

        // Only cache successfully loaded certificates.
        x509Certificates[key] = x509Certificate;
      }

      Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been cached.",
        x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

      return x509Certificate;
    }

    /// <summary>
    /// Clear the cache.
    /// </summary>
    public virtual void Clear()
    {
      Diagnostics.Verbose("Clearing the X.509 certificate cache.");

      // Afterwards every load method goes back to the wrapped loader on its next call.
      lock (x509Certificates)
      {
        x509Certificates.Clear();
      }
    }
  }
}
