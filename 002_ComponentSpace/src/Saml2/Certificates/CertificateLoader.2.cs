/*
 * Loads X.509 certificates from a base64 string, an application setting, a file or a certificate
 * store, and logs each load through verbose diagnostics. The key-based load reads the setting and
 * hands its text to the string load. The string load strips PEM markers and decodes base64 before
 * building the certificate. The string, key and file loads wrap unexpected failures in
 * SAMLCertificateException, and a store search must match exactly one certificate.
 */
namespace ComponentSpace.SAML2.Certificates
{
  using System;
  using System.Configuration;
  using System.IO;
  using System.Security.Cryptography.X509Certificates;
  using System.Web;
  using ComponentSpace.SAML2.Exceptions;
  using ComponentSpace.SAML2.Utility;

  /// <summary>
  /// This class provides a default certificate loader.
  /// </summary>
  public class CertificateLoader : ICertificateLoader
  {
    private const string preamble = "-----BEGIN CERTIFICATE-----";
    private const string postamble = "-----END CERTIFICATE-----";

    /// <summary>
    /// Cuts away everything up to and including the first begin marker, then everything from the
    /// end marker on. For example, "x-----BEGIN CERTIFICATE-----XYZ-----END CERTIFICATE-----y"
    /// becomes "XYZ". Text with neither marker comes back unchanged, so bare base64 is accepted
    /// too.
    /// </summary>
    private string RemoveCertificateWrapping(string certificateString)
    {
      int preambleIndex = certificateString.IndexOf(preamble);
      if (preambleIndex >= 0)
      {
        certificateString = certificateString.Substring(preambleIndex + preamble.Length);
      }

      preambleIndex = certificateString.IndexOf(postamble);
      if (preambleIndex >= 0)
      {
        certificateString = certificateString.Substring(0, preambleIndex);
      }

      return certificateString;
    }

    /// <summary>
    /// Load a X.509 certificate from a string.
    /// </summary>
    /// <param name="certificateString">The X.509 certificate as a string.</param>
    /// <param name="certificatePassword">The certificate password.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromString(string certificateString, string certificatePassword)
    {
      X509Certificate2 x509Certificate = null;

      Diagnostics.Verbose("Loading the X.509 certificate from a string.");

      try
      {
        // MachineKeySet puts any private key in the machine key set rather than the user's;
        // EphemeralKeySet asks that it be kept in memory rather than persisted.
        X509KeyStorageFlags flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.EphemeralKeySet;
        // Line breaks left around the body by the trimming do no harm, because
        // Convert.FromBase64String ignores white space.
        x509Certificate = new X509Certificate2(Convert.FromBase64String(RemoveCertificateWrapping(certificateString)), certificatePassword, flags);

        Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been loaded.", 
          x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);
      }
      catch (SAMLException)
      {
        // Exceptions already of type SAMLException pass through unwrapped.
        throw;
      }
      catch (Exception exception)
      {
        // Any other failure, such as bad base64 or a wrong password, becomes a
        // SAMLCertificateException with the original as the inner exception.
        throw new SAMLCertificateException(
          "The X.509 certificate could not be loaded from the string.", exception);
      }

      return x509Certificate;
    }

    /// <summary>
    /// Load a X.509 certificate from a configuration key.
    /// </summary>
    /// <param name="certificateKey">The configuration key.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromKey(string certificateKey)
    {
      Diagnostics.Verbose("Loading the X.509 certificate from the configuration with key {0}.", certificateKey);

      try
      {
        // The setting holds the certificate text itself; a missing key gives null, which the next
        // check rejects along with an empty value.
        string certificateString = ConfigurationManager.AppSettings[certificateKey];

        if (string.IsNullOrEmpty(certificateString))
        {
          throw new SAMLCertificateException(
            string.Format("The configuration key {0} is invalid.", certificateKey));
        }

        // Passes a null password.
        return LoadCertificateFromString(certificateString, null);
      }
      catch (SAMLException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw new SAMLCertificateException(
          string.Format("The X.509 certificate could not be loaded from the configuration with key {0}.", certificateKey), exception);
      }
    }

    /// <summary>
    /// Load a X.509 certificate from a file.
    /// </summary>
    /// <param name="certificateFile">The file.</param>
    /// <param name="certificatePassword">The certificate password.</param>
    /// <returns>The X.509 certificate.</returns>
    public virtual X509Certificate2 LoadCertificateFromFile(string certificateFile, string certificatePassword)
    {
      X509Certificate2 x509Certificate = null;

      // Relative names are combined with the ASP.NET application root, e.g. "certs/sp.pfx" under
      // root "/site/" becomes "/site/certs/sp.pfx".
      if (!Path.IsPathRooted(certificateFile))
      {
        string applicationPath = null;
        
        try
        {
          applicationPath = HttpRuntime.AppDomainAppPath;
        }
        catch (Exception) // catch-all exception intentional
        {
          // Reached when reading the application root throws; the process's current directory is
          // used instead.
          applicationPath = Directory.GetCurrentDirectory();
        }

        // A null or empty root leaves the name relative.
        if (!string.IsNullOrEmpty(applicationPath))
        {
          certificateFile = Path.Combine(applicationPath, certificateFile);
        }
      }

      Diagnostics.Verbose("Loading the X.509 certificate from the file {0}.", certificateFile);

      try
      {
        X509KeyStorageFlags flags = X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.EphemeralKeySet;
        x509Certificate = new X509Certificate2(certificateFile, certificatePassword, flags);

        Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been loaded.",
          x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);
      }
      catch (SAMLException)
      {
        throw;
      }
      catch (Exception exception)
      {
        throw new SAMLCertificateException(
          string.Format("The X.509 certificate could not be loaded from the file {0}.", certificateFile), exception);
      }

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
      X509Store store = null;
      
      try
      {
        Diagnostics.Verbose("Searching the X.509 store {0}/{1} for the certificate with find type: {2} and find value: {3}.", 
                            storeLocation, storeName, findType, findValue);

        store = new X509Store(storeName, storeLocation);

        // OpenExistingOnly makes Open fail rather than create a missing store. Like any failure in
        // this method other than the ones thrown below, that error reaches the caller unwrapped,
        // since there is only a finally.
        store.Open(OpenFlags.OpenExistingOnly);

        // Passing false for validOnly returns matches whatever their expiry or chain trust.
        X509Certificate2Collection x509Certificates = store.Certificates.Find(findType, findValue, false);
        if (x509Certificates == null || x509Certificates.Count == 0)
        {
          // A distinguished-name search with no hits is retried with FindBySubjectName, which also
          // matches a subject that merely contains the value.
          if (findType == X509FindType.FindBySubjectDistinguishedName)
          {
            x509Certificates = store.Certificates.Find(X509FindType.FindBySubjectName, findValue, false);
          }
        }

        if (x509Certificates == null || x509Certificates.Count == 0)
        {
          throw new SAMLCertificateException(
            string.Format("The X.509 certificate with find type: {0} and find value: {1} could not be found in the X.509 store {2}/{3}.",
            findType, findValue, storeLocation, storeName));
        }

        // Several matches are an error rather than a choice, so the caller gets exactly one
        // certificate or an exception.
        if (x509Certificates.Count > 1)
        {
          throw new SAMLCertificateException(
            string.Format("Multiple X.509 certificates with find type: {0} and find value: {1} were found in the X.509 store {2}/{3}.",
            findType, findValue, storeLocation, storeName));
        }

        X509Certificate2 x509Certificate = x509Certificates[0];

        Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} has been loaded.", 
          x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint);

        return x509Certificate;
      }
      finally
      {
        // Runs on every exit, including the return and the throws above; store is still null if
        // the X509Store constructor failed.
        if (store != null)
        {
          store.Close();
        }
      }
    }
  }
}
