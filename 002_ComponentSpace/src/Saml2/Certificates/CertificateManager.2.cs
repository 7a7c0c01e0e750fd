namespace ComponentSpace.SAML2.Certificates
{
  using System.Collections.Generic;
  using System.Security.Cryptography.X509Certificates;
  using ComponentSpace.SAML2.Configuration;
  using ComponentSpace.SAML2.Exceptions;

  /// <summary>
  /// This class provides an X.509 certificate manager.
  /// </summary>
  public class CertificateManager : ICertificateManager
  {
    private ICertificateLoader certificateLoader;

    /// <summary>
    /// The constructor.
    /// </summary>
    /// <param name="certificateLoader">The certificate loader.</param>
    public CertificateManager(ICertificateLoader certificateLoader)
    {
      this.certificateLoader = certificateLoader;
    }

    /// <summary>
    /// Check the X.509 certificate for a private key.
    /// </summary>
    /// <param name="x509Certificate">The X.509 certificate.</param>
    private static void CheckForPrivateKey(X509Certificate2 x509Certificate)
    {
      if (!x509Certificate.HasPrivateKey)
      {
        throw new SAMLConfigurationException(
          string.Format("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} doesn't have a private key.",
                         x509Certificate.Subject, x509Certificate.SerialNumber, x509Certificate.Thumbprint));
      }
    }

    /// <summary>
    /// Gets the X.509 certificate loader.
    /// </summary>
    /// <value>
    /// The X.509 certificate loader.
    /// </value>
    public virtual ICertificateLoader CertificateLoader
    {
      get {return certificateLoader;}
    }

    /// <summary>
    /// Load a X.509 certificate from the specified configured values.
    /// </summary>
    /// <param name="certificateConfiguration">The X.509 certificate configuration.</param>
    /// <returns>The X.509 certificate.</returns>
    private X509Certificate2 LoadCertificate(CertificateConfiguration certificateConfiguration)
    {
      if (!string.IsNullOrEmpty(certificateConfiguration.String))
      {
        return certificateLoader.LoadCertificateFromString(certificateConfiguration.String, certificateConfiguration.Password);
      }

      if (!string.IsNullOrEmpty(certificateConfiguration.Key))
      {
        return certificateLoader.LoadCertificateFromKey(certificateConfiguration.Key);
      }

      if (!string.IsNullOrEmpty(certificateConfiguration.FileName))
      {
        return certificateLoader.LoadCertificateFromFile(certificateConfiguration.FileName, certificateConfiguration.Password);
      }

      X509FindType? findType = null;
      object findValue = null;

      if (!string.IsNullOrEmpty(certificateConfiguration.SerialNumber))
      {
        findType = X509FindType.FindBySerialNumber;
        findValue = certificateConfiguration.SerialNumber;
      }
      else if (!string.IsNullOrEmpty(certificateConfiguration.Thumbprint))
      {
        findType = X509FindType.FindByThumbprint;
        findValue = certificateConfiguration.Thumbprint;
      }
      else if (!string.IsNullOrEmpty(certificateConfiguration.SubjectName))
      {
        findType = X509FindType.FindBySubjectDistinguishedName;
        findValue = certificateConfiguration.SubjectName;
      }
      
      if (findType != null && findValue != null)
      {
        return certificateLoader.LoadCertificateFromStore(certificateConfiguration.StoreLocation,
          certificateConfiguration.StoreName, findType.Value, findValue);
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the local identity provider to verify local signatures.
    /// </summary>
    /// <param name="localIdentityProviderConfiguration">Local identity provider configuration to allow access to configured X.509 certificates.</param>
    /// <param name="partnerServiceProviderConfiguration">
    /// The partner service provider configuration to allow access to configured X.509 certificates.
    /// May be null.
    /// If non-null then partner certificates configured at the service provider are included in the collection.
    /// </param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetLocalIdentityProviderSignatureCertificates(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab local certificates configured at the service provider level.
      if (partnerServiceProviderConfiguration != null)
      {
        foreach (CertificateConfiguration certificateConfiguration in partnerServiceProviderConfiguration.LocalCertificates)
        {
          if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Signature) == CertificateConfiguration.CertificateUse.Signature)
          {
            certificate = LoadCertificate(certificateConfiguration);
            if (certificate != null)
            {
              CheckForPrivateKey(certificate);
              certificates.Add(certificate);
            }
          }
        }
      }

      // Grab local certificates configured at the identity provider level.
      foreach (CertificateConfiguration certificateConfiguration in localIdentityProviderConfiguration.LocalCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Signature) == CertificateConfiguration.CertificateUse.Signature)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            CheckForPrivateKey(certificate);
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the local service provider to verify local signatures.
    /// </summary>
    /// <param name="localServiceProviderConfiguration">Local service provider configuration to allow access to configured X.509 certificates.</param>
    /// <param name="partnerIdentityProviderConfiguration">
    /// The partner identity provider configuration to allow access to configured X.509 certificates.
    /// May be null.
    /// If non-null then partner certificates configured at the identity provider are included in the collection.
    /// </param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetLocalServiceProviderSignatureCertificates(LocalServiceProviderConfiguration localServiceProviderConfiguration, PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab local certificates configured at the identity provider level.
      if (partnerIdentityProviderConfiguration != null)
      {
        foreach (CertificateConfiguration certificateConfiguration in partnerIdentityProviderConfiguration.LocalCertificates)
        {
          if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Signature) == CertificateConfiguration.CertificateUse.Signature)
          {
            certificate = LoadCertificate(certificateConfiguration);
            if (certificate != null)
            {
              CheckForPrivateKey(certificate);
              certificates.Add(certificate);
            }
          }
        }
      }

      // Grab local certificates configured at the service provider level.
      foreach (CertificateConfiguration certificateConfiguration in localServiceProviderConfiguration.LocalCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Signature) == CertificateConfiguration.CertificateUse.Signature)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            CheckForPrivateKey(certificate);
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the local identity provider to decrypt assertions.
    /// </summary>
    /// <param name="localIdentityProviderConfiguration">Local identity provider configuration to allow access to configured X.509 certificates.</param>
    /// <param name="partnerServiceProviderConfiguration">
    /// The partner service provider configuration to allow access to configured X.509 certificates.
    /// May be null.
    /// If non-null then partner certificates configured at the service provider are included in the collection.
    /// </param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetLocalIdentityProviderEncryptionCertificates(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab local certificates configured at the service provider level.
      if (partnerServiceProviderConfiguration != null)
      {
        foreach (CertificateConfiguration certificateConfiguration in partnerServiceProviderConfiguration.LocalCertificates)
        {
          if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Encryption) == CertificateConfiguration.CertificateUse.Encryption)
          {
            certificate = LoadCertificate(certificateConfiguration);
            if (certificate != null)
            {
              CheckForPrivateKey(certificate);
              certificates.Add(certificate);
            }
          }
        }
      }

      // Grab local certificates configured at the identity provider level.
      foreach (CertificateConfiguration certificateConfiguration in localIdentityProviderConfiguration.LocalCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Encryption) == CertificateConfiguration.CertificateUse.Encryption)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            CheckForPrivateKey(certificate);
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the local service provider to decrypt attributes.
    /// </summary>
    /// <param name="localServiceProviderConfiguration">Local service provider configuration to allow access to configured X.509 certificates.</param>
    /// <param name="partnerIdentityProviderConfiguration">
    /// The partner identity provider configuration to allow access to configured X.509 certificates.
    /// May be null.
    /// If non-null then partner certificates configured at the identity provider are included in the collection.
    /// </param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetLocalServiceProviderEncryptionCertificates(LocalServiceProviderConfiguration localServiceProviderConfiguration, PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab local certificates configured at the identity provider level.
      if (partnerIdentityProviderConfiguration != null)
      {
        foreach (CertificateConfiguration certificateConfiguration in partnerIdentityProviderConfiguration.LocalCertificates)
        {
          if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Encryption) == CertificateConfiguration.CertificateUse.Encryption)
          {
            certificate = LoadCertificate(certificateConfiguration);
            if (certificate != null)
            {
              CheckForPrivateKey(certificate);
              certificates.Add(certificate);
            }
          }
        }
      }

      // Grab local certificates configured at the service provider level.
      foreach (CertificateConfiguration certificateConfiguration in localServiceProviderConfiguration.LocalCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Encryption) == CertificateConfiguration.CertificateUse.Encryption)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            CheckForPrivateKey(certificate);
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the service provider to verify identity provider signatures.
    /// </summary>
    /// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration to allow access to configured X.509 certificates.</param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetPartnerIdentityProviderSignatureCertificates(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab partner certificates configured at the identity provider level.
      foreach (CertificateConfiguration certificateConfiguration in partnerIdentityProviderConfiguration.PartnerCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Signature) == CertificateConfiguration.CertificateUse.Signature)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the identity provider to verify service provider signatures.
    /// </summary>
    /// <param name="partnerServiceProviderConfiguration">The partner service provider configuration to allow access to configured X.509 certificates.</param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetPartnerServiceProviderSignatureCertificates(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab partner certificates configured at the service provider level.
      foreach (CertificateConfiguration certificateConfiguration in partnerServiceProviderConfiguration.PartnerCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Signature) == CertificateConfiguration.CertificateUse.Signature)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the service provider to encrypt assertions.
    /// </summary>
    /// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration to allow access to configured X.509 certificates.</param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetPartnerIdentityProviderEncryptionCertificates(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab partner certificates configured at the identity provider level.
      foreach (CertificateConfiguration certificateConfiguration in partnerIdentityProviderConfiguration.PartnerCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Encryption) == CertificateConfiguration.CertificateUse.Encryption)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }

    /// <summary>
    /// Gets the collection of X.509 certificate that can be used by the identity provider to encrypt attributes.
    /// </summary>
    /// <param name="partnerServiceProviderConfiguration">The partner service provider configuration to allow access to configured X.509 certificates.</param>
    /// <returns>
    /// The collection of X.509 certificates.
    /// This may be null.
    /// </returns>
    public virtual IList<X509Certificate2> GetPartnerServiceProviderEncryptionCertificates(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
    {
      IList<X509Certificate2> certificates = new List<X509Certificate2>();
      X509Certificate2 certificate = null;

      // Grab partner certificates configured at the service provider level.
      foreach (CertificateConfiguration certificateConfiguration in partnerServiceProviderConfiguration.PartnerCertificates)
      {
        if ((certificateConfiguration.Use & CertificateConfiguration.CertificateUse.Encryption) == CertificateConfiguration.CertificateUse.Encryption)
        {
          certificate = LoadCertificate(certificateConfiguration);
          if (certificate != null)
          {
            certificates.Add(certificate);
          }
        }
      }

      if (certificates.Count > 0)
      {
        return certificates;
      }

      return null;
    }
  }
}
