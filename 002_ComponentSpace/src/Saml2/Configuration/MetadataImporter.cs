using ComponentSpace.SAML2.Metadata;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Metadata importer.
	/// </summary>
	public static class MetadataImporter
	{
		/// <summary>
		/// Get the preferred endpoint with the first matching preferred binding.
		/// </summary>
		/// <param name="endpoints">Endpoints containing the preferred endpoint.</param>
		/// <param name="preferredBindings">Preferred list of bindings.</param>
		/// <returns>The preferred endpoint.</returns>
		private static EndpointType GetPreferredEndpoint(IList<EndpointType> endpoints, IList<string> preferredBindings)
		{
			foreach (string preferredBinding in preferredBindings)
			{
				foreach (EndpointType endpoint in endpoints)
				{
					if (endpoint.Binding == preferredBinding)
					{
						return endpoint;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Get the preferred indexed endpoint with the first matching preferred binding.
		/// </summary>
		/// <param name="endpoints">Indexed endpoints containing the preferred indexed endpoint.</param>
		/// <param name="preferredBindings">Preferred list of bindings.</param>
		/// <returns>The preferred indexed endpoint.</returns>
		private static EndpointType GetPreferredEndpoint(IList<IndexedEndpointType> endpoints, IList<string> preferredBindings)
		{
			foreach (string preferredBinding in preferredBindings)
			{
				foreach (EndpointType endpoint in endpoints)
				{
					if (endpoint.Binding == preferredBinding)
					{
						return endpoint;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Determine whether the X.509 certificate is valid.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>True, if the certificate is valid; otherwise, false.</returns>
		private static bool IsValidCertificate(X509Certificate2 x509Certificate)
		{
			try
			{
				return !string.IsNullOrEmpty(x509Certificate.Subject);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Convert the certificate to a string.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The X.509 certificate as a string.</returns>
		private static string ToString(X509Certificate2 x509Certificate)
		{
            return Convert.ToBase64String(x509Certificate.Export(X509ContentType.Cert));
        }

		/// <summary>
		/// Create a file name based on the certificate.
		/// </summary>
		/// <param name="x509Certificate">The X.509 certificate.</param>
		/// <returns>The file name.</returns>
		private static string CreateFileName(X509Certificate2 x509Certificate)
		{
			string subject = Regex.Replace(x509Certificate.Subject, @"CN=", "", RegexOptions.IgnoreCase);
			return string.Format("{0}_{1}.cer", Regex.Replace(subject, @"[^A-Za-z0-9_=\.]+", "_"), x509Certificate.Thumbprint);
		}

		/// <summary>
		/// Import certificates.
		/// </summary>
		/// <param name="roleDescriptor">The role descriptor containing the certificates.</param>
		/// <param name="certificateFolder">The certificate folder.</param>
		/// <returns>A list of partner certificates.</returns>
		private static IList<CertificateConfiguration> ImportCertificates(RoleDescriptorType roleDescriptor, string certificateFolder)
		{
			IList<CertificateConfiguration> partnerCertificates = new List<CertificateConfiguration>();

			foreach (KeyDescriptor keyDescriptor in roleDescriptor.KeyDescriptors)
			{
				KeyInfo keyInfo = new KeyInfo();
				keyInfo.LoadXml(keyDescriptor.KeyInfo);

				IEnumerator enumerator = keyInfo.GetEnumerator(typeof(KeyInfoX509Data));

				while (enumerator.MoveNext())
				{
					foreach (X509Certificate2 x509Certificate in ((KeyInfoX509Data)enumerator.Current).Certificates)
					{
						if (IsValidCertificate(x509Certificate))
						{
							CertificateConfiguration partnerCertificate = new CertificateConfiguration();

							if (!string.IsNullOrEmpty(keyDescriptor.Use))
							{
								switch (keyDescriptor.Use)
								{
									case "signing": partnerCertificate.Use = CertificateConfiguration.CertificateUse.Signature; break;
									case "encryption": partnerCertificate.Use = CertificateConfiguration.CertificateUse.Encryption; break;
								}
							}

							if (string.IsNullOrEmpty(certificateFolder))
							{
								partnerCertificate.String = ToString(x509Certificate);
							}
							else
							{
								Directory.CreateDirectory(certificateFolder);
								string fileName = Path.Combine(certificateFolder, CreateFileName(x509Certificate));

								partnerCertificate.FileName = fileName;

								SaveCertificate(x509Certificate, fileName);
							}

							partnerCertificates.Add(partnerCertificate);
						}
					}
				}
			}

			return partnerCertificates;
		}

		/// <summary>
		/// Import the partner identity provider. Namely, import names, settings and URLs.
		/// </summary>
		/// <param name="entityID">The entiry ID.</param>
		/// <param name="idpSSODescriptor">The identity provider SSO descriptor.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		/// <returns>The partner identity provider configuration.</returns>
		private static PartnerIdentityProviderConfiguration Import(string entityID, IDPSSODescriptor idpSSODescriptor, string certificateFolder)
		{
			PartnerIdentityProviderConfiguration idp = new PartnerIdentityProviderConfiguration();

			idp.Name = entityID;

			idp.SignAuthnRequest = idpSSODescriptor.WantAuthnRequestsSigned;
			
			// Determine partner SSO URL, preferring the HTTP Redirect binding.
			EndpointType endpoint = GetPreferredEndpoint(idpSSODescriptor.SingleSignOnServices, new List<string>() {
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" });

			if (endpoint != null)
			{
				idp.SingleSignOnServiceBinding = endpoint.Binding;
				idp.SingleSignOnServiceUrl = endpoint.Location;
			}

			// Determine partner slo URL, preferring the HTTP Redirect binding.
			endpoint = GetPreferredEndpoint(idpSSODescriptor.SingleLogoutServices, new List<string>() {
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" });

			if (endpoint != null)
			{
				idp.SingleLogoutServiceBinding = endpoint.Binding;
				idp.SingleLogoutServiceUrl = endpoint.Location;
				idp.SingleLogoutServiceResponseUrl = endpoint.ResponseLocation;
			}

			// Set the first name identifier format.
			if (idpSSODescriptor.NameIDFormats.Count > 0)
			{
				idp.NameIDFormat = idpSSODescriptor.NameIDFormats[0];
			}

			// Import certificates.
			idp.PartnerCertificates = ImportCertificates(idpSSODescriptor, certificateFolder);

			return idp;
		}

		/// <summary>
		/// Import the partner service provider. Namely, import names, settings and URLs.
		/// </summary>
		/// <param name="entityID">The entiry ID.</param>
		/// <param name="spSSODescriptor">The service provider SSO descriptor.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		/// <returns>The partner service provider configuration.</returns>
		private static PartnerServiceProviderConfiguration Import(string entityID, SPSSODescriptor spSSODescriptor, string certificateFolder)
		{
			PartnerServiceProviderConfiguration partnerServiceProvider = new PartnerServiceProviderConfiguration();

			// Set the name which is the same as the entity ID.
			partnerServiceProvider.Name = entityID;

			// Determine whether the authn requests and assertions should be signed.
			partnerServiceProvider.WantAuthnRequestSigned = spSSODescriptor.AuthnRequestsSigned;
			partnerServiceProvider.SignAssertion = spSSODescriptor.WantAssertionsSigned;

			// Determine the assertion consumer service URL, preferring the HTTP POST binding.
			EndpointType endpoint = GetPreferredEndpoint(spSSODescriptor.AssertionConsumerServices, new List<string>() {
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" });

			if (endpoint != null)
			{
				partnerServiceProvider.AssertionConsumerServiceUrl = endpoint.Location;
			}

			// Determine the partner slo URL.
			endpoint = GetPreferredEndpoint(spSSODescriptor.SingleLogoutServices, new List<string>() {
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect",
				"urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" });

			if (endpoint != null)
			{
				partnerServiceProvider.SingleLogoutServiceBinding = endpoint.Binding;
				partnerServiceProvider.SingleLogoutServiceUrl = endpoint.Location;
				partnerServiceProvider.SingleLogoutServiceResponseUrl = endpoint.ResponseLocation;
			}

			// Set the first name identifier format.
			if (spSSODescriptor.NameIDFormats.Count > 0)
			{
				partnerServiceProvider.NameIDFormat = spSSODescriptor.NameIDFormats[0];
			}

			// Import certificates.
			partnerServiceProvider.PartnerCertificates = ImportCertificates(spSSODescriptor, certificateFolder);

			return partnerServiceProvider;
		}

		/// <summary>
		/// Save the X.509 certificate.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <param name="fileName">The file name.</param>
        public static void SaveCertificate(X509Certificate2 x509Certificate, string fileName)
		{
			StringBuilder certificateText = new StringBuilder();
			certificateText.AppendLine("-----BEGIN CERTIFICATE-----");
			certificateText.AppendLine(Convert.ToBase64String(x509Certificate.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
			certificateText.AppendLine("-----END CERTIFICATE-----");

			File.WriteAllText(fileName, certificateText.ToString());
		}

		/// <summary>
		/// Import partner identity providers from metadata.
		/// </summary>
		/// <param name="entityDescriptor">The entity descriptor.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		/// <returns>A list of partner identity providers.</returns>
		public static IList<PartnerIdentityProviderConfiguration> ImportIdentityProviders(EntityDescriptor entityDescriptor, string certificateFolder)
		{
			IList<PartnerIdentityProviderConfiguration> identityProviders = new List<PartnerIdentityProviderConfiguration>();

			foreach (IDPSSODescriptor idpSSODescriptor in entityDescriptor.IDPSSODescriptors)
			{
				identityProviders.Add(Import(entityDescriptor.EntityID.URI, idpSSODescriptor, certificateFolder));
			}

			return identityProviders;
		}

		/// <summary>
		/// Import partner identity providers from metadata.
		/// </summary>
		/// <param name="entitiesDescriptor">The entities descriptor.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		/// <returns>A list of partner identity providers.</returns>
		public static IList<PartnerIdentityProviderConfiguration> ImportIdentityProviders(EntitiesDescriptor entitiesDescriptor, string certificateFolder)
		{
			List<PartnerIdentityProviderConfiguration> identityProviders = new List<PartnerIdentityProviderConfiguration>();

			foreach (EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
			{
				identityProviders.AddRange(ImportIdentityProviders(entityDescriptor, certificateFolder));
			}

			return identityProviders;
		}

		/// <summary>
		/// Import partner service providers from metadata.
		/// </summary>
		/// <param name="entityDescriptor">The entity descriptor.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		/// <returns>A list of partner service providers.</returns>
		public static IList<PartnerServiceProviderConfiguration> ImportServiceProviders(EntityDescriptor entityDescriptor, string certificateFolder)
		{
			IList<PartnerServiceProviderConfiguration> partnerServiceProviders = new List<PartnerServiceProviderConfiguration>();

			foreach (SPSSODescriptor spSSODescriptor in entityDescriptor.SPSSODescriptors)
			{
				partnerServiceProviders.Add(Import(entityDescriptor.EntityID.URI, spSSODescriptor, certificateFolder));
			}

			return partnerServiceProviders;
		}

		/// <summary>
		/// Import partner service providers from metadata.
		/// </summary>
		/// <param name="entitiesDescriptor">The entities descriptor.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		/// <returns>A list of partner service providers.</returns>
		public static IList<PartnerServiceProviderConfiguration> ImportServiceProviders(EntitiesDescriptor entitiesDescriptor, string certificateFolder)
		{
			List<PartnerServiceProviderConfiguration> partnerServiceProviders = new List<PartnerServiceProviderConfiguration>();

			foreach (EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
			{
				partnerServiceProviders.AddRange(ImportServiceProviders(entityDescriptor, certificateFolder));
			}

			return partnerServiceProviders;
		}

		/// <summary>
		/// Import partner identity providers from the specified metadata into the SAML configuration.
		/// </summary>
		/// <param name="entityDescriptor">The SAML 2.0 entity descriptor.</param>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		public static void ImportIdentityProviders(EntityDescriptor entityDescriptor, SAMLConfiguration samlConfiguration, string certificateFolder)
		{
			foreach (PartnerIdentityProviderConfiguration identityProvider in ImportIdentityProviders(entityDescriptor, certificateFolder))
			{
				samlConfiguration.RemovePartnerIdentityProvider(identityProvider.Name);
				samlConfiguration.AddPartnerIdentityProvider(identityProvider);
			}
		}

		/// <summary>
		/// Import partner identity providers from the specified metadata into the SAML configuration.
		/// </summary>
		/// <param name="entitiesDescriptor">The SAML 2.0 entities descriptor.</param>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		public static void ImportIdentityProviders(EntitiesDescriptor entitiesDescriptor, SAMLConfiguration samlConfiguration, string certificateFolder)
		{
			foreach (EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
			{
				ImportIdentityProviders(entityDescriptor, samlConfiguration, certificateFolder);
			}
		}

		/// <summary>
		/// Import partner service providers from the specified metadata into the SAML configuration.
		/// </summary>
		/// <param name="entityDescriptor">The SAML 2.0 entity descriptor.</param>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		public static void ImportServiceProviders(EntityDescriptor entityDescriptor, SAMLConfiguration samlConfiguration, string certificateFolder)
		{
			foreach (PartnerServiceProviderConfiguration partnerServiceProvider in ImportServiceProviders(entityDescriptor, certificateFolder))
			{
				samlConfiguration.RemovePartnerServiceProvider(partnerServiceProvider.Name);
				samlConfiguration.AddPartnerServiceProvider(partnerServiceProvider);
			}
		}

		/// <summary>
		/// Import partner service providers from the specified metadata into the SAML configuration.
		/// </summary>
		/// <param name="entitiesDescriptor">The SAML 2.0 entities descriptor.</param>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		public static void ImportServiceProviders(EntitiesDescriptor entitiesDescriptor, SAMLConfiguration samlConfiguration, string certificateFolder)
		{
			foreach (EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
			{
				ImportServiceProviders(entityDescriptor, samlConfiguration, certificateFolder);
			}
		}

		/// <summary>
		/// Import partners from the specified metadata into the SAML configuration.
		/// </summary>
		/// <param name="entityDescriptor">The SAML 2.0 entity descriptor.</param>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		public static void Import(EntityDescriptor entityDescriptor, SAMLConfiguration samlConfiguration, string certificateFolder)
		{
			ImportIdentityProviders(entityDescriptor, samlConfiguration, certificateFolder);
			ImportServiceProviders(entityDescriptor, samlConfiguration, certificateFolder);
		}

		/// <summary>
		/// Import partners from the specified metadata into the SAML configuration.
		/// </summary>
		/// <param name="entitiesDescriptor">The SAML 2.0 entities descriptor.</param>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="certificateFolder">The folder to store imported certificates.</param>
		public static void Import(EntitiesDescriptor entitiesDescriptor, SAMLConfiguration samlConfiguration, string certificateFolder)
		{
			foreach (EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
			{
				Import(entityDescriptor, samlConfiguration, certificateFolder);
			}
		}
	}
}
