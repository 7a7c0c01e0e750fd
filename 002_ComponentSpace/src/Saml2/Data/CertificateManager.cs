/*
 * Loads the local and partner certificates named in a SAML configuration into the storage
 * inherited from AbstractCertificateManager. Initialize visits the local identity provider, the
 * local service provider, then every partner identity provider and partner service provider, and
 * calls LoadCertificate for each. LoadCertificate reads a file when CertificateFile is set and
 * searches the local machine personal store otherwise. A certificate that is configured but cannot
 * be loaded raises SAMLCertificateException; a provider with no certificate settings gets null.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Security.Cryptography.X509Certificates;

using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Data
{
	public class CertificateManager : AbstractCertificateManager
	{
		// Load the X.509 certificate from file.
		private static X509Certificate2 LoadCertificateFromFile(ProviderConfiguration providerConfiguration)
		{
			X509Certificate2 x509Certificate = null;

			// An empty CertificateFile returns null, which makes LoadCertificate fall back to the
			// store search.
			if (!String.IsNullOrEmpty(providerConfiguration.CertificateFile))
			{
				string certificateFile = providerConfiguration.CertificateFile;

				// If the certificate file path isn't rooted, use the application's path.
				if (!Path.IsPathRooted(certificateFile))
				{
					string applicationPath = null;

					try
					{
						applicationPath = HttpRuntime.AppDomainAppPath;
					}
					catch (Exception)
					{
						// We may be using the configuration file without a web app.
						applicationPath = Directory.GetCurrentDirectory();
					}

					// If no base path could be found, the relative path is left unchanged.
					// Otherwise a relative path such as certs\sp.pfx is resolved under the web
					// application root, or under the working directory when running outside a web
					// app.
					if (!String.IsNullOrEmpty(applicationPath))
					{
						certificateFile = Path.Combine(applicationPath, certificateFile);
					}
				}

				string certificatePassword = providerConfiguration.CertificatePassword;

				// An explicit CertificatePassword wins; the app setting named by
				// CertificatePasswordKey is read only when no password is given. A named key that
				// is missing or empty fails here, instead of attempting the load without a
				// password.
				if (String.IsNullOrEmpty(providerConfiguration.CertificatePassword) &&
					!String.IsNullOrEmpty(providerConfiguration.CertificatePasswordKey))
				{
					certificatePassword = WebConfigurationManager.AppSettings[providerConfiguration.CertificatePasswordKey];

					if (String.IsNullOrEmpty(certificatePassword))
					{
						throw new SAMLCertificateException(String.Format("The certificate password key {0} doesn't exist in web.config.", providerConfiguration.CertificatePasswordKey));
					}
				}

				// Load the certificate from the file.
				Diagnostics.Verbose("Loading the X.509 certificate from the file {0}.", certificateFile);

				try
				{
					// MachineKeySet keeps the private key in the machine key store rather than a
					// user profile.
					x509Certificate = new X509Certificate2(certificateFile, certificatePassword, X509KeyStorageFlags.MachineKeySet);

					Diagnostics.Verbose("The X.509 certificate {0} has been loaded.", x509Certificate.Subject);
				}
				catch (SAMLException)
				{
					// SAML exceptions pass through unchanged; any other failure is wrapped with
					// the file name for context.
					throw;
				}
				catch (Exception exception)
				{
					throw new SAMLCertificateException(String.Format("The X.509 certificate could not be loaded from the file {0}.", certificateFile), exception);
				}
			}

			return x509Certificate;
		}

		// Load the X.509 certificate from the local machine key store.
		private static X509Certificate2 LoadCertificateFromStore(ProviderConfiguration providerConfiguration)
		{
			X509Store x509Store = null;
			X509Certificate2 x509Certificate;

			try
			{
				x509Certificate = null;
				string certificateName = null;
				X509Certificate2Collection x509Certificates = null;

				x509Store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
				x509Store.Open(OpenFlags.ReadOnly);

				// Search for the certificate.
				if (!String.IsNullOrEmpty(providerConfiguration.CertificateSerialNumber))
				{
					Diagnostics.Verbose("Searching the local machine X.509 store for the certificate with serial number {0}.", providerConfiguration.CertificateSerialNumber);

					certificateName = providerConfiguration.CertificateSerialNumber;
					// Passing false for validOnly means expired or untrusted certificates still
					// match.
					x509Certificates = x509Store.Certificates.Find(X509FindType.FindBySerialNumber, providerConfiguration.CertificateSerialNumber, false);
				}
				else if (!String.IsNullOrEmpty(providerConfiguration.CertificateThumbprint))
				{
					Diagnostics.Verbose("Searching the local machine X.509 store for the certificate with thumbprint {0}.", providerConfiguration.CertificateThumbprint);

					certificateName = providerConfiguration.CertificateThumbprint;
					x509Certificates = x509Store.Certificates.Find(X509FindType.FindByThumbprint, providerConfiguration.CertificateThumbprint, false);
				}
				else if (!String.IsNullOrEmpty(providerConfiguration.CertificateSubject))
				{
					Diagnostics.Verbose("Searching the local machine X.509 store for the certificate with subject name {0}.", providerConfiguration.CertificateSubject);

					certificateName = providerConfiguration.CertificateSubject;
					x509Certificates = x509Store.Certificates.Find(X509FindType.FindBySubjectDistinguishedName, providerConfiguration.CertificateSubject, false);

					// When no exact distinguished name matches, the search is repeated with
					// FindBySubjectName, which matches any certificate whose subject contains the
					// text and so can return several.
					if (x509Certificates == null || x509Certificates.Count == 0)
					{
						x509Certificates = x509Store.Certificates.Find(X509FindType.FindBySubjectName, providerConfiguration.CertificateSubject, false);
					}
				}

				// If serial number, thumbprint and subject are all empty, no search was made and
				// null is returned without error.
				if (!String.IsNullOrEmpty(certificateName))
				{
					// Check a certificate was found.
					if (x509Certificates == null || x509Certificates.Count == 0)
					{
						throw new SAMLCertificateException(String.Format("The X.509 certificate {0} could not be found in the local machine store.", certificateName));
					}
					else if (x509Certificates.Count > 1)
					{
						// Exactly one match is required; an ambiguous selector is an error rather
						// than an arbitrary choice.
						throw new SAMLCertificateException(String.Format("Multiple {0} X.509 certificates were found in the local machine store.", certificateName));
					}
					else
					{
						x509Certificate = x509Certificates[0];

						Diagnostics.Verbose("The X.509 certificate {0} has been loaded.", x509Certificate.Subject);
					}
				}
			}
			finally
			{
				// The store is closed even when a search or check throws.
				if (x509Store != null)
				{
					x509Store.Close();
				}
			}

			return x509Certificate;
		}

		// Load the X.509 certificate.
		private static X509Certificate2 LoadCertificate(ProviderConfiguration providerConfiguration)
		{
			X509Certificate2 x509Certificate = LoadCertificateFromFile(providerConfiguration);

			if (x509Certificate == null)
			{
				x509Certificate = LoadCertificateFromStore(providerConfiguration);
			}

			return x509Certificate;
		}

		/// <summary>
		/// Initialize the certificate manager.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration from which certificates are loaded.</param>
		public void Initialize(SAMLConfiguration samlConfiguration)
		{
			// Load the local certificates.

			if (samlConfiguration.IdentityProviderConfiguration != null)
			{
				LocalIdentityProviderCertificate = LoadCertificate(samlConfiguration.IdentityProviderConfiguration);
			}

			if (samlConfiguration.ServiceProviderConfiguration != null)
			{
				LocalServiceProviderCertificate = LoadCertificate(samlConfiguration.ServiceProviderConfiguration);
			}

			// Load the partner certificates.
			foreach (PartnerIdentityProviderConfiguration partnerProviderConfiguration in samlConfiguration.PartnerIdentityProviderConfigurations.Values)
			{
				// Partners are keyed by Name. The service provider loop runs second, so a partner
				// service provider overwrites a partner identity provider with the same name. A
				// null certificate is still added.
				AddPartnerCertificate(partnerProviderConfiguration.Name, LoadCertificate(partnerProviderConfiguration));
			}

			foreach (PartnerServiceProviderConfiguration partnerProviderConfiguration in samlConfiguration.PartnerServiceProviderConfigurations.Values)
			{
				AddPartnerCertificate(partnerProviderConfiguration.Name, LoadCertificate(partnerProviderConfiguration));
			}
		}
	}
}
