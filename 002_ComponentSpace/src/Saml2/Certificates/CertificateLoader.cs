using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace ComponentSpace.Saml2.Certificates
{
    /// <summary>
    /// Loads X.509 certificates.
    /// </summary>
    public class CertificateLoader : ICertificateLoader
	{
        readonly ILogger<CertificateLoader> logger;
        readonly IConfiguration configuration;

        const string preamble = "-----BEGIN CERTIFICATE-----";
        const string postamble = "-----END CERTIFICATE-----";

        readonly X509KeyStorageFlags[] x509KeyStorageFlagsOptions =
        [
            // Ephemeral unless PersisteKeySet is set explicitly.
            // No filesystem permission errors on Linux container.
            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable | X509KeyStorageFlags.EphemeralKeySet,
            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable,

            // Persist the private key to the key store.
            // Filesystem permission errors on Linux container.
            X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.EphemeralKeySet,
            X509KeyStorageFlags.MachineKeySet,
        ];

        /// <summary>
        /// Initialises a new instance of the <see cref="CertificateLoader"/> class.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public CertificateLoader(IConfiguration configuration, ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<CertificateLoader>();
            this.configuration = configuration;
        }

        /// <summary>
        /// Asynchronously load an X.509 certificate.
        /// </summary>
        /// <param name="certificateBytes">The certificate certificateBytes.</param>
        /// <param name="certificatePassword">The optional certificate certificatePassword.</param>
        /// <returns>
        /// The X.509 certificate.
        /// </returns>
        /// <exception cref="Exceptions.SamlCertificateException">The X.509 certificate could not be loaded.</exception>
        public virtual Task<X509Certificate2> LoadCertificateFromBytesAsync(byte[] certificateBytes, string? certificatePassword = null)
        {
            try
            {
                return Task.FromResult(LoadCertificate(certificateBytes, certificatePassword));
            }
            catch (Exception exception)
            {
                throw new SamlCertificateException("The X.509 certificate could not be loaded from the byte array.", exception);
            }
        }

        /// <summary>
        /// Asynchronously load an X.509 certificate.
        /// </summary>
        /// <param name="certificateString">The certificate string.</param>
        /// <param name="certificatePassword">The optional certificate certificatePassword.</param>
        /// <returns>
        /// The X.509 certificate.
        /// </returns>
        /// <exception cref="Exceptions.SamlCertificateException">The X.509 certificate could not be loaded.</exception>
        public virtual Task<X509Certificate2> LoadCertificateFromStringAsync(string certificateString, string? certificatePassword = null)
        {
            try
            {
                logger.LogDebug("Loading the X.509 certificate from a string.");

                X509Certificate2 certificate = LoadCertificate(Convert.FromBase64String(RemoveCertificateWrapping(certificateString)), certificatePassword);

                logger.LogDebug($"The X.509 certificate with subject name {certificate.Subject}, serial number {certificate.SerialNumber} and thumbprint {certificate.Thumbprint} has been loaded.");

                return Task.FromResult(certificate);
            }
            catch (Exception exception)
            {
                throw new SamlCertificateException("The X.509 certificate could not be loaded from the string.", exception);
            }
        }

        /// <summary>
        /// Asynchronously load an X.509 certificate from file.
        /// </summary>
        /// <param name="certificateFile">The certificate file. Can be relative to the current directory.</param>
        /// <param name="certificatePassword">The optional certificate certificatePassword.</param>
        /// <returns>
        /// The X.509 certificate.
        /// </returns>
        /// <exception cref="Exceptions.SamlCertificateException">The X.509 certificate could not be loaded.</exception>
        public virtual Task<X509Certificate2> LoadCertificateFromFileAsync(string certificateFile, string? certificatePassword = null)
        {
            try
            {
                if (!Path.IsPathRooted(certificateFile))
                {
                    certificateFile = Path.Combine(Directory.GetCurrentDirectory(), certificateFile);
                }

                logger.LogDebug("Loading the X.509 certificate from the file " + certificateFile + ".");

                X509Certificate2 certificate = LoadCertificate(certificateFile, certificatePassword);

                logger.LogDebug($"The X.509 certificate with subject name {certificate.Subject}, serial number {certificate.SerialNumber} and thumbprint {certificate.Thumbprint} has been loaded.");

                return Task.FromResult(certificate);
            }
            catch (Exception exception)
            {
                throw new SamlCertificateException("The X.509 certificate could not be loaded from the file " + certificateFile + ".", exception);
            }
        }

        /// <summary>
        /// Asynchronously load an X.509 certificate from an X.509 store.
        /// </summary>
        /// <param name="storeName">The store name.</param>
        /// <param name="storeLocation">The store location.</param>
        /// <param name="findType">The find type.</param>
        /// <param name="findValue">The find value.</param>
        /// <returns>
        /// The X.509 certificate.
        /// </returns>
        /// <exception cref="Exceptions.SamlCertificateException">The X.509 certificate could not be loaded.</exception>
        public virtual Task<X509Certificate2> LoadCertificateFromStoreAsync(string storeName, StoreLocation storeLocation, X509FindType findType, object findValue)
        {
            try
            {
                logger.LogDebug($"Searching the {storeLocation}/{storeName} X.509 store for the certificate with find type {findType} and find value {findValue}.");

                using var x509Store = new X509Store(storeName, storeLocation);

                x509Store.Open(OpenFlags.ReadOnly);

                X509Certificate2Collection certificateCollection = x509Store.Certificates.Find(findType, findValue, false);

                // The certificate can't be found by subject distinguished name in .NET Framework.
                // However, it can be found by subject name.
                if ((certificateCollection == null) || (certificateCollection.Count == 0))
                {
                    if (findType == X509FindType.FindBySubjectDistinguishedName)
                    {
                        certificateCollection = x509Store.Certificates.Find(X509FindType.FindBySubjectName, findValue, false);
                    }
                }

                if ((certificateCollection == null) || (certificateCollection.Count == 0))
                {
                    throw new SamlCertificateException($"The X.509 certificate with find type {findType} and value {findValue} could not be found in the {storeLocation} {storeName} X.509 store.");
                }

                if (certificateCollection.Count > 1)
                {
                    using var disposableCertificateList = new DisposableList<X509Certificate2>(ToList(certificateCollection));

                    throw new SamlCertificateException($"Multiple X.509 certificates with find type {findType} and value {findValue} were found in the {storeLocation} {storeName} X.509 store.");
                }

                X509Certificate2 certificate = certificateCollection[0];

                logger.LogDebug($"The X.509 certificate with subject name {certificate.Subject}, serial number {certificate.SerialNumber} and thumbprint {certificate.Thumbprint} has been loaded.");

                return Task.FromResult(certificate);
            }
            catch (Exception exception)
            {
                throw new SamlCertificateException($"The X.509 certificate with find type {findType} and value {findValue} could not be loaded from the {storeLocation} {storeName} X.509 store.", exception);
            }
        }

        /// <summary>
        /// Asynchronously load an X.509 certificate from the string configuration value specified by the key.
        /// </summary>
        /// <param name="certificateKey">The certificate key.</param>
        /// <returns>
        /// The X.509 certificate.
        /// </returns>
        /// <exception cref="Exceptions.SamlCertificateException">The X.509 certificate could not be loaded.</exception>
        public virtual Task<X509Certificate2> LoadCertificateFromKeyAsync(string certificateKey)
        {
            try
            {
                logger.LogDebug("Loading the X.509 certificate from the configuration with key " + certificateKey + ".");

                string? certificateString = configuration[certificateKey];

                if (string.IsNullOrEmpty(certificateString))
                {
                    throw new SamlCertificateException("The configuration key " + certificateKey + " is invalid.");
                }

                return LoadCertificateFromStringAsync(certificateString);
            }
            catch (Exception exception)
            {
                throw new SamlCertificateException("The X.509 certificate could not be loaded from the configuration with key " + certificateKey + ".", exception);
            }
        }

        X509Certificate2 LoadCertificate(byte[] certificateBytes, string? certificatePassword = null)
        {
            X509ContentType certificateType = X509Certificate2.GetCertContentType(certificateBytes);

            switch (certificateType)
            {
                case X509ContentType.Cert:
                case X509ContentType.SerializedCert:
                    {
                        return X509CertificateLoader.LoadCertificate(certificateBytes);
                    }
                case X509ContentType.Pfx:
                    {
                        Exception? exception = null;

                        // Try different key storage flags.
                        // e.g. Filesystem permission errors on Linux container.
                        foreach (X509KeyStorageFlags x509KeyStorageFlags in x509KeyStorageFlagsOptions)
                        {
                            try
                            {
                                return X509CertificateLoader.LoadPkcs12(certificateBytes, certificatePassword, x509KeyStorageFlags);
                            }
                            catch(Exception exception2)
                            {
                                logger.LogDebug(exception2, "The certificate failed to load using the flags {flags}.", x509KeyStorageFlags);

                                exception = exception2;
                            }
                        }

                        throw exception ?? new SamlCertificateException("The certificate failed to load.");
                    }
                default:
                    {
                        throw new SamlCertificateException($"The certificate type {certificateType} isn't supported.");
                    }
            }
        }

        X509Certificate2 LoadCertificate(string certificateFile, string? certificatePassword = null)
        {
            X509ContentType certificateType = X509Certificate2.GetCertContentType(certificateFile);

            switch (certificateType)
            {
                case X509ContentType.Cert:
                case X509ContentType.SerializedCert:
                    {
                        return X509CertificateLoader.LoadCertificateFromFile(certificateFile);
                    }
                case X509ContentType.Pfx:
                    {
                        Exception? exception = null;

                        // Try different key storage flags.
                        // e.g. Filesystem permission errors on Linux container.
                        foreach (X509KeyStorageFlags x509KeyStorageFlags in x509KeyStorageFlagsOptions)
                        {
                            try
                            {
                                return X509CertificateLoader.LoadPkcs12FromFile(certificateFile, certificatePassword, x509KeyStorageFlags);
                            }
                            catch (Exception exception2)
                            {
                                logger.LogDebug(exception2, "The certificate failed to load using the flags {flags}.", x509KeyStorageFlags);

                                exception = exception2;
                            }
                        }

                        throw exception ?? new SamlCertificateException("The certificate failed to load.");
                    }
                default:
                    {
                        throw new SamlCertificateException($"The certificate type {certificateType} isn't supported.");
                    }
            }
        }

        /// <summary>
        /// Remove the preamble and postamble residue from the certificate string.
        /// </summary>
        /// <param name="certificateString">The certificate string.</param>
        /// <returns>
        /// The certificate string with wrapping residue removed.
        /// </returns>
        private string RemoveCertificateWrapping(string certificateString)
        {
            int index = certificateString.IndexOf(preamble);

            if (index >= 0)
            {
                certificateString = certificateString.Substring(index + preamble.Length);
            }

            index = certificateString.IndexOf(postamble);

            if (index >= 0)
            {
                certificateString = certificateString.Substring(0, index);
            }

            return certificateString;
        }

        private IList<X509Certificate2> ToList(X509Certificate2Collection certificateCollection)
        {
            var certificateList = new List<X509Certificate2>();

            foreach (X509Certificate2 certificate in certificateCollection)
            {
                certificateList.Add(certificate);
            }

            return certificateList;
        }
    }
}
