using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Logging;
using static ComponentSpace.Saml2.Configuration.Certificate;

namespace ComponentSpace.Saml2.Certificates
{
    /// <summary>
    /// Manages X.509 certificates.
    /// </summary>
    public class CertificateManager : ICertificateManager
	{
        readonly ILogger<CertificateManager> logger;
        readonly ICertificateLoader certificateLoader;
        readonly CertificateValidators certificateValidators;

        public CertificateManager(ICertificateLoader certificateLoader, CertificateValidators certificateValidators, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<CertificateManager>();

            this.certificateLoader = certificateLoader;
            this.certificateValidators = certificateValidators;
        }

        /// <summary>
        /// Get the local (i.e. identity provider) identity provider signature X.509 certificates.
        /// </summary>
        /// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
        /// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetLocalIdentityProviderSignatureCertificatesAsync(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, PartnerServiceProviderConfiguration? partnerServiceProviderConfiguration)
		{
			return GetLocalIdentityProviderCertificatesAsync(localIdentityProviderConfiguration, partnerServiceProviderConfiguration, CertificateUse.Signature);
        }

        /// <summary>
        /// Get the local (i.e. service provider) service provider signature X.509 certificates.
        /// </summary>
        /// <param name="localServiceProviderConfiguration">The local service provider configuration.</param>
        /// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetLocalServiceProviderSignatureCertificatesAsync(LocalServiceProviderConfiguration localServiceProviderConfiguration, PartnerIdentityProviderConfiguration? partnerIdentityProviderConfiguration)
        {
            return GetLocalServiceProviderCertificatesAsync(localServiceProviderConfiguration, partnerIdentityProviderConfiguration, CertificateUse.Signature);
        }

        /// <summary>
        /// Get the local (i.e. identity provider) identity provider encryption X.509 certificates.
        /// </summary>
        /// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
        /// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetLocalIdentityProviderEncryptionCertificatesAsync(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, PartnerServiceProviderConfiguration? partnerServiceProviderConfiguration)
        {
            return GetLocalIdentityProviderCertificatesAsync(localIdentityProviderConfiguration, partnerServiceProviderConfiguration, CertificateUse.Encryption);
        }

        /// <summary>
        /// Get the local (i.e. service provider) service provider encryption X.509 certificates.
        /// </summary>
        /// <param name="localServiceProviderConfiguration">The local service provider configuration.</param>
        /// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetLocalServiceProviderEncryptionCertificatesAsync(LocalServiceProviderConfiguration localServiceProviderConfiguration, PartnerIdentityProviderConfiguration? partnerIdentityProviderConfiguration)
        {
            return GetLocalServiceProviderCertificatesAsync(localServiceProviderConfiguration, partnerIdentityProviderConfiguration, CertificateUse.Encryption);
        }

        /// <summary>
        /// Get the partner identity provider signature X.509 certificates.
        /// </summary>
        /// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetPartnerIdentityProviderSignatureCertificatesAsync(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
        {
            return GetPartnerIdentityProviderCertificatesAsync(partnerIdentityProviderConfiguration, CertificateUse.Signature);
        }

        /// <summary>
        /// Get the partner service provider signature X.509 certificates.
        /// </summary>
        /// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetPartnerServiceProviderSignatureCertificatesAsync(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
        {
            return GetPartnerServiceProviderCertificatesAsync(partnerServiceProviderConfiguration, CertificateUse.Signature);
        }

        /// <summary>
        /// Get the partner identity provider encryption X.509 certificates.
        /// </summary>
        /// <param name="partnerIdentityProviderConfiguration">The partner identity provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetPartnerIdentityProviderEncryptionCertificatesAsync(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
        {
            return GetPartnerIdentityProviderCertificatesAsync(partnerIdentityProviderConfiguration, CertificateUse.Encryption);
        }

        /// <summary>
        /// Get the partner service provider encryption X.509 certificates.
        /// </summary>
        /// <param name="partnerServiceProviderConfiguration">The partner service provider configuration.</param>
        /// <returns>
        /// The X.509 certificates.
        /// </returns>
        public Task<IList<X509Certificate2>> GetPartnerServiceProviderEncryptionCertificatesAsync(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
        {
            return GetPartnerServiceProviderCertificatesAsync(partnerServiceProviderConfiguration, CertificateUse.Encryption);
        }

        private async Task<IList<X509Certificate2>> GetLocalIdentityProviderCertificatesAsync(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, PartnerServiceProviderConfiguration? partnerServiceProviderConfiguration, CertificateUse certificateUse)
        {
            using var disposableCertificates = new DisposableList<X509Certificate2>(new List<X509Certificate2>());

            // Include any partner service provider local certificates.
            if (partnerServiceProviderConfiguration != null)
            {
                disposableCertificates.List.AddRange(await LoadLocalCertificatesAsync(partnerServiceProviderConfiguration, certificateUse));
            }

            // Include any local identity provider local certificates.
            disposableCertificates.List.AddRange(await LoadLocalCertificatesAsync(localIdentityProviderConfiguration, certificateUse));

            return disposableCertificates.Release();
        }

        private async Task<IList<X509Certificate2>> GetLocalServiceProviderCertificatesAsync(LocalServiceProviderConfiguration localServiceProviderConfiguration, PartnerIdentityProviderConfiguration? partnerIdentityProviderConfiguration, CertificateUse certificateUse)
        {
            using var disposableCertificates = new DisposableList<X509Certificate2>(new List<X509Certificate2>());

            // Include any partner identity provider local certificates.
            if (partnerIdentityProviderConfiguration != null)
            {
                disposableCertificates.List.AddRange(await LoadLocalCertificatesAsync(partnerIdentityProviderConfiguration, certificateUse));
            }

            // Include any local service provider local certificates.
            disposableCertificates.List.AddRange(await LoadLocalCertificatesAsync(localServiceProviderConfiguration, certificateUse));

            return disposableCertificates.Release();
        }

        async Task<IList<X509Certificate2>> GetPartnerIdentityProviderCertificatesAsync(PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration, CertificateUse certificateUse)
        {
            return await LoadPartnerCertificatesAsync(partnerIdentityProviderConfiguration, certificateUse);
        }

        async Task<IList<X509Certificate2>> GetPartnerServiceProviderCertificatesAsync(PartnerServiceProviderConfiguration partnerServiceProviderConfiguration, CertificateUse certificateUse)
        {
            return await LoadPartnerCertificatesAsync(partnerServiceProviderConfiguration, certificateUse);
        }

        private Task<IList<X509Certificate2>> LoadLocalCertificatesAsync(ProviderConfiguration providerConfiguration, CertificateUse certificateUse)
        {
            return LoadCertificatesAsync(providerConfiguration.LocalCertificates, certificateUse, true);
        }

        private Task<IList<X509Certificate2>> LoadPartnerCertificatesAsync(PartnerProviderConfiguration partnerProviderConfiguration, CertificateUse certificateUse)
        {
            return LoadCertificatesAsync(partnerProviderConfiguration.PartnerCertificates, certificateUse, false);
        }

        private async Task<IList<X509Certificate2>> LoadCertificatesAsync(IList<Certificate>? certificates, CertificateUse certificateUse, bool privateKeyRequired)
        {
            using var disposableCertificates = new DisposableList<X509Certificate2>(new List<X509Certificate2>());

            if (certificates != null)
            {
                foreach (Certificate certificate in certificates)
                {
                    if ((certificate.GetUse() & certificateUse) == certificateUse)
                    {
                        X509Certificate2 certificateX509 = await LoadCertificateAsync(certificate);

                        // Validate the certificate.
                        if (!certificateValidators.Validate(certificateX509))
                        {
                            certificateX509.Reset();
                        }
                        else if (privateKeyRequired && !certificateX509.HasPrivateKey)
                        {
                            logger.LogDebug($"The X.509 certificate with subject name {certificateX509.Subject}, serial number {certificateX509.SerialNumber} and thumbprint {certificateX509.Thumbprint} doesn't have a private key.");

                            certificateX509.Reset();
                        }
                        else
                        {
                            disposableCertificates.List.Add(certificateX509);
                        }
                    }
                }
            }

            return disposableCertificates.Release();
        }

        private Task<X509Certificate2> LoadCertificateAsync(Certificate certificate)
        {
            if (!string.IsNullOrEmpty(certificate.String))
            {
                // Load from string.
                return certificateLoader.LoadCertificateFromStringAsync(certificate.String, certificate.Password);
            }
            else if (!string.IsNullOrEmpty(certificate.FileName))
            {
                // Load from file.
                return certificateLoader.LoadCertificateFromFileAsync(certificate.FileName, certificate.Password);
            }
            else if (!string.IsNullOrEmpty(certificate.Key))
            {
                // Load from key.
                return certificateLoader.LoadCertificateFromKeyAsync(certificate.Key);
            }
            else
            {
                // Load from store.
                X509FindType? findType = null;
                object? findValue = null;

                if (!string.IsNullOrEmpty(certificate.SerialNumber))
                {
                    // Defined the serial number, so strip any spaces found at regular intervals.
                    findType = X509FindType.FindBySerialNumber;
                    findValue = StripNonHexCharacters(certificate.SerialNumber!);
                }
                else if (!string.IsNullOrEmpty(certificate.Thumbprint))
                {
                    // Defined the thumbprint, so strip any spaces found at regular intervals.
                    findType = X509FindType.FindByThumbprint;
                    findValue = StripNonHexCharacters(certificate.Thumbprint!);
                }
                else if (!string.IsNullOrEmpty(certificate.SubjectName))
                {
                    findType = X509FindType.FindBySubjectDistinguishedName;
                    findValue = certificate.SubjectName;
                }
                else
                {
                    throw new SamlCertificateException("The X.509 certificate cannot be identified from its configuration.");
                }

                return certificateLoader.LoadCertificateFromStoreAsync(certificate.GetStoreName(), certificate.GetStoreLocation(), findType.Value, findValue!);
            }
        }

        /// <summary>
        /// Strip non-hex characters from the text.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>
        /// The text with non-hex characters stripped.
        /// </returns>
        private string StripNonHexCharacters(string text)
        {
            return Regex.Replace(text, "[^0-9a-f]", "", RegexOptions.IgnoreCase);
        }
    }
}
