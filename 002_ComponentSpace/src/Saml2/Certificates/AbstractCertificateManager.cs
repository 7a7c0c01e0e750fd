using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Certificates
{
    /// <summary>
    /// This abstract class implements the ICertificateManager interface.
    /// </summary>
    public abstract class AbstractCertificateManager : ICertificateManager
    {
        IDictionary<string, IList<X509Certificate2>> localIdentityProviderSignatureCertificates = new Dictionary<string, IList<X509Certificate2>>();
        IDictionary<string, IList<X509Certificate2>> localServiceProviderSignatureCertificates = new Dictionary<string, IList<X509Certificate2>>();
        IDictionary<string, IList<X509Certificate2>> localServiceProviderEncryptionCertificates = new Dictionary<string, IList<X509Certificate2>>();
        IDictionary<string, IList<X509Certificate2>> partnerIdentityProviderSignatureCertificates = new Dictionary<string, IList<X509Certificate2>>();
        IDictionary<string, IList<X509Certificate2>> partnerServiceProviderSignatureCertificates = new Dictionary<string, IList<X509Certificate2>>();
        IDictionary<string, IList<X509Certificate2>> partnerServiceProviderEncryptionCertificates = new Dictionary<string, IList<X509Certificate2>>();

        /// <summary>
        /// Create a key to uniquely identify a certificate associated with a SAML configuration and partner name.
        /// </summary>
        /// <param name="configurationID">The configuration identifier.</param> 
        /// <param name="providerName">The partner name, or null if the SAML profile name doesn't distingush partners.</param> 
        /// <returns>The key.</returns>
        static string CreateKey(string configurationID, string providerName)
        {
            return string.Format("{0}+{1}", configurationID, providerName);
        }

        /// <summary>
        /// Add an X.509 certificate for a SAML SSO configuration and partner name.
        /// </summary>
        /// <param name="certificates">The certificate collection.</param>
        /// <param name="configurationID">The configuration identifier.</param>
        /// <param name="partnerProviderName">The partner name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        private static void AddCertificate(IDictionary<string, IList<X509Certificate2>> certificates, string configurationID, string partnerProviderName, X509Certificate2 x509Certificate)
        {
            // Create the unique key.
            string key = CreateKey(configurationID, partnerProviderName);
            
            // Check whether the certificate collection exists.
            if (!certificates.ContainsKey(key))
            {
                // Create a new certificate collection.
                certificates[key] = new List<X509Certificate2>();
            }

            certificates[key].Add(x509Certificate);
        }

        /// <summary>
        /// Load an X.509 certificate from file.
        /// </summary>
        /// <param name="certificateFile">The certificate file.</param>
        /// <param name="certificatePassword">The certificate password.</param>
        /// <returns>The X.509 certificate.</returns>
        public static X509Certificate2 LoadCertificateFromFile(string certificateFile, string certificatePassword)
        {
            X509Certificate2 x509Certificate = null;

            if (!System.IO.Path.IsPathRooted(certificateFile))
            {
                // Try using the application path when hosted.
                string appPath = null;

                try
                {
                    appPath = HttpRuntime.AppDomainAppPath;
                }
                catch (Exception)
                {
                    // Fall back to the current directory.
                    appPath = System.IO.Directory.GetCurrentDirectory();
                }

                if (!string.IsNullOrEmpty(appPath))
                {
                    certificateFile = System.IO.Path.Combine(appPath, certificateFile);
                }
            }

            Diagnostics.Verbose("Loading the X.509 certificate from the file {0}.", certificateFile);

            try
            {
                x509Certificate = new X509Certificate2(certificateFile, certificatePassword, X509KeyStorageFlags.MachineKeySet);
                Diagnostics.Verbose("The X.509 certificate with subject name {0} and serial number {1} has been loaded.", x509Certificate.Subject, x509Certificate.SerialNumber);
            }
            catch (Exceptions.SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new Exceptions.SAMLCertificateException(string.Format("The X.509 certificate could not be loaded from the file {0}.", certificateFile), exception);
            }

            return x509Certificate;
        }

        /// <summary>
        /// Load an X.509 certificate from the certificate store.
        /// </summary>
        /// <param name="storeLocation">Store location.</param>
        /// <param name="findType">X.509 find type.</param>
        /// <param name="findValue">X.509 find value corresponding to the find type.</param>
        /// <returns>The X.509 certificate.</returns>
        public static X509Certificate2 LoadCertificateFromStore(StoreLocation storeLocation, X509FindType findType, object findValue)
        {
            X509Store x509Store = null;

            try
            {
                Diagnostics.Verbose("Searching the X.509 store {0} for the certificate with find type: {1} and find value: {2}.",
                    storeLocation, findType, findValue);

                x509Store = new X509Store(StoreName.My, storeLocation);
                x509Store.Open(OpenFlags.ReadOnly);
                X509Certificate2Collection x509Certificates = x509Store.Certificates.Find(findType, findValue, false);

                if (x509Certificates == null || x509Certificates.Count == 0)
                {
                    // Did not find the certificate using the X.509 distinguished name.
                    // As a last ditch attempt, search using a subset of the name.
                    // Entering a DN of CN=ABC, OU=ComponentSpace, C=US will search for 
                    // all certificates with a subject name containing all of the elements.
                    // This allows a user to search using a shorter name, e.g., ABC.
                    if (findType == X509FindType.FindBySubjectDistinguishedName)
                    {
                        x509Certificates = x509Store.Certificates.Find(X509FindType.FindBySubjectName, findValue, false);
                    }
                }

                if (x509Certificates == null || x509Certificates.Count == 0)
                {
                    throw new Exceptions.SAMLCertificateException(string.Format("The X.509 certificate with find type: {0} and find value: {1} could not be found in the X.509 store {2}.",
                        findType, findValue, storeLocation));
                }
                else if (x509Certificates.Count > 1)
                {
                    throw new Exceptions.SAMLCertificateException(string.Format("Multiple X.509 certificates with find type: {0} and find value: {1} were found in the X.509 store {2}.",
                        findType, findValue, storeLocation));
                }

                X509Certificate2 x509Certificate = x509Certificates[0];

                Diagnostics.Verbose("The X.509 certificate with subject name {0} and serial number {1} has been loaded.", x509Certificate.Subject, x509Certificate.SerialNumber);

                return x509Certificate;
            }
            finally
            {
                if (x509Store != null)
                {
                    x509Store.Close();
                }
            }
        }

        /// <summary>
        /// Add an X.509 private/public certificate for signing outbound messages sent by the local 
        /// identity provider SAML SSO configuration for a partner service provider.
        /// </summary>
        /// <param name="configurationID">The local identity provider configuration identifier.</param>
        /// <param name="partnerServiceProviderName">The partner service provider name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        public virtual void AddLocalIdentityProviderSignatureCertificate(string configurationID, string partnerServiceProviderName, X509Certificate2 x509Certificate)
        {
            if (!x509Certificate.HasPrivateKey)
            {
                throw new Exceptions.SAMLConfigurationException("The local identity provider X.509 signature certificate doesn't have a private key.");
            }

            // Let's be nice and give a little more info to help with debugging.
            if (Diagnostics.VerboseEnabled)
            {
                if (string.IsNullOrEmpty(partnerServiceProviderName))
                {
                    Diagnostics.Verbose("Caching the local identity provider signature certificate for the {0} configuration.", configurationID);
                }
                else
                {
                    Diagnostics.Verbose("Caching the local identity provider signature certificate for the {0} configuration and partner service provider {1}.", configurationID, partnerServiceProviderName);
                }
            }

            AddCertificate(localIdentityProviderSignatureCertificates, configurationID, partnerServiceProviderName, x509Certificate);
        }

        /// <summary>
        /// Add an X.509 private/public certificate for signing outbound messages sent by the local 
        /// service provider SAML SSO configuration for a partner identity provider.
        /// </summary>
        /// <param name="configurationID">The local service provider configuration identifier.</param>
        /// <param name="partnerIdentityProviderName">The partner identity provider name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        public virtual void AddLocalServiceProviderSignatureCertificate(string configurationID, string partnerIdentityProviderName, X509Certificate2 x509Certificate)
        {
            if (!x509Certificate.HasPrivateKey)
            {
                throw new Exceptions.SAMLConfigurationException("The local service provider X.509 signature certificate doesn't have a private key.");
            }

            // Let's be nice and give a little more info to help with debugging.
            if (Diagnostics.VerboseEnabled)
            {
                if (string.IsNullOrEmpty(partnerIdentityProviderName))
                {
                    Diagnostics.Verbose("Caching the local service provider signature certificate for the {0} configuration.", configurationID);
                }
                else
                {
                    Diagnostics.Verbose("Caching the local service provider signature certificate for the {0} configuration and partner identity provider {1}.", configurationID, partnerIdentityProviderName);
                }
            }

            AddCertificate(localServiceProviderSignatureCertificates, configurationID, partnerIdentityProviderName, x509Certificate);
        }
 
        /// <summary>
        /// Add an X.509 private/public certificate for decrypting encrypted assertions sent to the local 
        /// service provider SAML SSO configuration for a partner identity provider.
        /// </summary>
        /// <param name="configurationID">The local service provider configuration identifier.</param>
        /// <param name="partnerIdentityProviderName">The partner identity provider name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        public virtual void AddLocalServiceProviderEncryptionCertificate(string configurationID, string partnerIdentityProviderName, X509Certificate2 x509Certificate)
        {
            if (!x509Certificate.HasPrivateKey)
            {
                throw new Exceptions.SAMLConfigurationException("The local service provider X.509 encryption certificate doesn't have a private key.");
            }

            // Let's be nice and give a little more info to help with debugging.
            if (Diagnostics.VerboseEnabled)
            {
                if (string.IsNullOrEmpty(partnerIdentityProviderName))
                {
                    Diagnostics.Verbose("Caching the local service provider encryption certificate for the {0} configuration.", configurationID);
                }
                else
                {
                    Diagnostics.Verbose("Caching the local service provider encryption certificate for the {0} configuration and partner identity provider {1}.", configurationID, partnerIdentityProviderName);
                }
            }

            AddCertificate(localServiceProviderEncryptionCertificates, configurationID, partnerIdentityProviderName, x509Certificate);
        }
 
        /// <summary>
        /// Add an X.509 certificate for validating the signature in inbound messages received by the 
        /// local service provider SAML SSO configuration from a partner identity provider.
        /// </summary>
        /// <param name="configurationID">The local service provider configuration identifier.</param>
        /// <param name="partnerIdentityProviderName">The partner identity provider name.</param> 
        /// <param name="x509Certificate">The X.509 certificate.</param>
        public virtual void AddPartnerIdentityProviderSignatureCertificate(string configurationID, string partnerIdentityProviderName, X509Certificate2 x509Certificate)
        {
            Diagnostics.Verbose("Caching the signature certificate for the {0} configuration partner identity provider {1}.", configurationID, partnerIdentityProviderName);

            AddCertificate(partnerIdentityProviderSignatureCertificates, configurationID, partnerIdentityProviderName, x509Certificate);
        }

        /// <summary>
        /// Add an X.509 certificate for validating the signature in inbound messages received by the 
        /// local identity provider SAML SSO configuration from a partner service provider.
        /// </summary>
        /// <param name="configurationID">The local identity provider configuration identifier.</param>
        /// <param name="partnerServiceProviderName">The partner service provider name.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        public virtual void AddPartnerServiceProviderSignatureCertificate(string configurationID, string partnerServiceProviderName, X509Certificate2 x509Certificate)
        {
            Diagnostics.Verbose("Caching the signature certificate for the {0} configuration partner service provider {1}.", configurationID, partnerServiceProviderName);

            AddCertificate(partnerServiceProviderSignatureCertificates, configurationID, partnerServiceProviderName, x509Certificate);
        }
 
        /// <summary>
        /// Add an X.509 certificate for encrypting an assertion sent from the local 
        /// identity provider SAML SSO configuration to a partner service provider.
        /// </summary>
        /// <param name="configurationID">The local identity provider configuration identifier.</param>
        /// <param name="partnerServiceProviderName">The partner service provider name.</param>
        /// <param name="x509Certificate">The X.509 certificate.</param>
        public virtual void AddPartnerServiceProviderEncryptionCertificate(string configurationID, string partnerServiceProviderName, X509Certificate2 x509Certificate)
        {
            Diagnostics.Verbose("Caching the encryption certificate for the {0} configuration partner service provider {1}.", configurationID, partnerServiceProviderName);

            AddCertificate(partnerServiceProviderEncryptionCertificates, configurationID, partnerServiceProviderName, x509Certificate);
        }
 
        /// <summary>
        /// Get the X.509 private/public certificates for signing outbound messages sent by the 
        /// local identity provider SAML SSO configuration for a partner service provider.
        /// </summary>
        /// <param name="configurationID">The local identity provider configuration identifier.</param>
        /// <param name="partnerServiceProviderName">The partner service provider name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <returns>The list of X.509 certificates, or null if there are no certificates.</returns>
        public virtual IList<X509Certificate2> GetLocalIdentityProviderSignatureCertificates(string configurationID, string partnerServiceProviderName)
        {
            Diagnostics.Verbose("Retrieving the local identity provider signature certificates for the {0} configuration and partner service provider {1}.", configurationID, partnerServiceProviderName);

            // First try to get the certificate for the partner service provider.
            string key = CreateKey(configurationID, partnerServiceProviderName);

            if (!string.IsNullOrEmpty(partnerServiceProviderName) && localIdentityProviderSignatureCertificates.ContainsKey(key))
            {
                return localIdentityProviderSignatureCertificates[key];
            }

            // Try to get the certificate without a partner service provider name. This will find certificates that
            // apply to all partners.
            key = CreateKey(configurationID, null);

            if (localIdentityProviderSignatureCertificates.ContainsKey(key))
            {
                return localIdentityProviderSignatureCertificates[key];
            }

            return null;
        }
 
        /// <summary>
        /// Get the X.509 private/public certificates for signing outbound messages sent by the 
        /// local service provider SAML SSO configuration for a partner identity provider.
        /// </summary>
        /// <param name="configurationID">The local service provider configuration identifier.</param>
        /// <param name="partnerIdentityProviderName">The partner identity provider name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <returns>The list of X.509 certificates, or null if there are no certificates.</returns>
        public virtual IList<X509Certificate2> GetLocalServiceProviderSignatureCertificates(string configurationID, string partnerIdentityProviderName)
        {
            Diagnostics.Verbose("Retrieving the local service provider signature certificates for the {0} configuration and partner identity provider {1}.", configurationID, partnerIdentityProviderName);

            // First try to get the certificate for the partner identity provider.
            string key = CreateKey(configurationID, partnerIdentityProviderName);

            if (!string.IsNullOrEmpty(partnerIdentityProviderName) && localServiceProviderSignatureCertificates.ContainsKey(key))
            {
                return localServiceProviderSignatureCertificates[key];
            }

            // Try to get the certificate without a partner identity provider name. This will find certificates that
            // apply to all partners.
            key = CreateKey(configurationID, null);

            if (localServiceProviderSignatureCertificates.ContainsKey(key))
            {
                return localServiceProviderSignatureCertificates[key];
            }

            return null;
        }
 
        /// <summary>
        /// Get the X.509 private/public certificates for decrypting inbound encrypted assertions sent to a local 
        /// service provider SAML SSO configuration from a partner identity provider.
        /// </summary>
        /// <param name="configurationID">The local service provider configuration identifier.</param>
        /// <param name="partnerIdentityProviderName">The partner identity provider name, or null if the SAML profile name doesn't distingush partners.</param>
        /// <returns>The list of X.509 certificates, or null if there are no certificates.</returns>
        public virtual IList<X509Certificate2> GetLocalServiceProviderEncryptionCertificates(string configurationID, string partnerIdentityProviderName)
        {
            Diagnostics.Verbose("Retrieving the local service provider encryption certificates for the {0} configuration and partner identity provider {1}.", configurationID, partnerIdentityProviderName);

            // First try to get the certificate for the partner identity provider.
            string key = CreateKey(configurationID, partnerIdentityProviderName);

            if (!string.IsNullOrEmpty(partnerIdentityProviderName) && localServiceProviderEncryptionCertificates.ContainsKey(key))
            {
                return localServiceProviderEncryptionCertificates[key];
            }

            // Try to get the certificate without a partner identity provider name. This will find certificates that
            // apply to all partners.
            key = CreateKey(configurationID, null);

            if (localServiceProviderEncryptionCertificates.ContainsKey(key))
            {
                return localServiceProviderEncryptionCertificates[key];
            }

            return null;
        }
 
        /// <summary>
        /// Get the X.509 certificates for validating the signature in inbound messages received by the 
        /// local service provider SAML SSO configuration from a partner identity provider.
        /// </summary>
        /// <param name="configurationID">The local service provider configuration identifier.</param> 
        /// <param name="partnerIdentityProviderName">The partner identity provider name.</param> 
        /// <returns>The X.509 certificates.</returns>
        public virtual IList<X509Certificate2> GetPartnerIdentityProviderSignatureCertificates(string configurationID, string partnerIdentityProviderName)
        {
            Diagnostics.Verbose("Retrieving the signature certificates for the {0} configuration partner identity provider {1}.", configurationID, partnerIdentityProviderName);

            // Create the unique key.
            string key = CreateKey(configurationID, partnerIdentityProviderName);

            if (!partnerIdentityProviderSignatureCertificates.ContainsKey(key))
            {
                return null;
            }

            return partnerIdentityProviderSignatureCertificates[key];
        }

        /// <summary>
        /// Get the X.509 certificates for validating the signature in inbound messages received by the 
        /// local identity provider SAML SSO configuration from a partner service provider.
        /// </summary>
        /// <param name="configurationID">The local identity provider configuration identifier.</param>
        /// <param name="partnerServiceProviderName">The partner service provider name.</param>
        /// <returns>The X.509 certificates.</returns>
        public virtual IList<X509Certificate2> GetPartnerServiceProviderSignatureCertificates(string configurationID, string partnerServiceProviderName)
        {
            Diagnostics.Verbose("Retrieving the signature certificates for the {0} configuration partner service provider {1}.", configurationID, partnerServiceProviderName);

            // Create the unique key.
            string key = CreateKey(configurationID, partnerServiceProviderName);

            if (!partnerServiceProviderSignatureCertificates.ContainsKey(key))
            {
                return null;
            }

            return partnerServiceProviderSignatureCertificates[key];
        }
 
        /// <summary>
        /// Get the X.509 certificates for encrypting an assertion sent from the local 
        /// identity provider SAML SSO configuration to a partner service provider.
        /// </summary>
        /// <param name="configurationID">The local identity provider configuration identifier.</param>
        /// <param name="partnerServiceProviderName">The partner service provider name.</param>
        /// <returns>The X.509 certificates.</returns>
        public virtual IList<X509Certificate2> GetPartnerServiceProviderEncryptionCertificates(string configurationID, string partnerServiceProviderName)
        {
            Diagnostics.Verbose("Retrieving the encryption certificates for the {0} configuration partner service provider {1}.", configurationID, partnerServiceProviderName);

            // Create the unique key.
            string key = CreateKey(configurationID, partnerServiceProviderName);

            if (!partnerServiceProviderEncryptionCertificates.ContainsKey(key))
            {
                return null;
            }

            return partnerServiceProviderEncryptionCertificates[key];
        }
   }
}
