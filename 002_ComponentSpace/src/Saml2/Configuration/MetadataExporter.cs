using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Metadata;

namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Exports SAML entity descriptor metadata.
	/// </summary>
	public static class MetadataExporter
	{
		/// <summary>
		/// Create key info for the certificate.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <returns>The key info.</returns>
		private static KeyInfo CreateKeyInfo(X509Certificate2 x509Certificate)
		{
			// Create a KeyInfo
			KeyInfoX509Data keyInfoX509Data = new KeyInfoX509Data();
			keyInfoX509Data.AddCertificate(x509Certificate);

			KeyInfo result = new KeyInfo();
			result.AddClause(keyInfoX509Data);

			return result;
		}

		/// <summary>
		/// Create a key descriptor.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <param name="use">The certificate use.</param>
		/// <returns>The key descriptor.</returns>
		private static KeyDescriptor CreateKeyDescriptor(X509Certificate2 x509Certificate, string use)
		{
			KeyDescriptor result = new KeyDescriptor();
			
			KeyInfo keyInfo = CreateKeyInfo(x509Certificate);
			result.KeyInfo = keyInfo.GetXml();
			result.Use = use;

			return result;
		}
		
		/// <summary>
		/// Create a certificate list.
		/// </summary>
		/// <param name="x509Certificate">The X509 certificate.</param>
		/// <returns>A certificate list.</returns>
		private static IList<X509Certificate2> CreateCertificateList(X509Certificate2 x509Certificate)
		{
			if (x509Certificate == null)
			{
				return null;
			}
			
			return new List<X509Certificate2>(){x509Certificate};
		}

		/// <summary>
		/// Exports entity descriptor metadata from a local identity provider configuration.
		/// </summary>
		/// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
		/// <param name="x509Certificate">The local identity provider certificate.</param>
		/// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerServiceProviderConfiguration">The optional partner service provider configuration. The value may be null.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner service provider configuration allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, X509Certificate2 x509Certificate, string singleSignOnServiceURL, string singleLogoutServiceURL, PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
		{
			return Export(localIdentityProviderConfiguration, CreateCertificateList(x509Certificate), singleSignOnServiceURL, singleLogoutServiceURL, partnerServiceProviderConfiguration);
		}

		/// <summary>
		/// Exports entity descriptor metadata from a local identity provider configuration.
		/// </summary>
		/// <param name="localIdentityProviderConfiguration">The local identity provider configuration.</param>
		/// <param name="x509Certificates">The local identity provider certificates.</param>
		/// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerServiceProviderConfiguration">The optional partner service provider configuration. The value may be null.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner service provider configuration allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(LocalIdentityProviderConfiguration localIdentityProviderConfiguration, IList<X509Certificate2> x509Certificates, string singleSignOnServiceURL, string singleLogoutServiceURL, PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
		{
			if (localIdentityProviderConfiguration == null)
			{
				throw new SAMLConfigurationException("There is no local identity provider configuration to export.");
			}

			// Create the entity descriptor.
			EntityDescriptor result = new EntityDescriptor();
			result.EntityID = new EntityIDType(localIdentityProviderConfiguration.Name);
			
			// Create the IDP SSO descriptor.
			IDPSSODescriptor idpSsoDescriptor = new IDPSSODescriptor();
			idpSsoDescriptor.ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol";

			if (partnerServiceProviderConfiguration != null)
			{
				idpSsoDescriptor.WantAuthnRequestsSigned = partnerServiceProviderConfiguration.WantAuthnRequestSigned;
			}
			
			// Add the signing certificates to the IDP SSO descriptor.
			if (x509Certificates != null)
			{
				foreach (var x509Certificate in x509Certificates)
				{
					idpSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(x509Certificate, "signing"));
				}
			}
			
			// Add the name identifier formats to the IDP SSO descriptor.
			if (partnerServiceProviderConfiguration != null)
			{
				idpSsoDescriptor.NameIDFormats.Add(partnerServiceProviderConfiguration.NameIDFormat);
			}

			if (!String.IsNullOrEmpty(singleSignOnServiceURL))
			{
				// Add the HTTP-Redirect binding to the IDP SSO descriptor.
				idpSsoDescriptor.SingleSignOnServices.Add(new EndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", singleSignOnServiceURL, null));

				// Add the HTTP-POST binding to the IDP SSO descriptor.
				idpSsoDescriptor.SingleSignOnServices.Add(new EndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", singleSignOnServiceURL, null));
			}
			
			if (!String.IsNullOrEmpty(singleLogoutServiceURL))
			{
				// Add the HTTP-Redirect binding to the IDP SSO descriptor.
				idpSsoDescriptor.SingleLogoutServices.Add(new EndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", singleLogoutServiceURL, null));

				// Add the HTTP-POST binding to the IDP SSO descriptor.
				idpSsoDescriptor.SingleLogoutServices.Add(new EndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", singleLogoutServiceURL, null));
			}

			// Add the IDP SSO descriptor to the entity descriptor.
			result.IDPSSODescriptors.Add(idpSsoDescriptor);

			return result;
		}

		/// <summary>
		/// Export entity descriptor metadata from a local identity provider configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="x509Certificate">The local identity provider certificate.</param>
		/// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner service provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner service provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(SAMLConfiguration samlConfiguration, X509Certificate2 x509Certificate, string singleSignOnServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			return Export(samlConfiguration, CreateCertificateList(x509Certificate), singleSignOnServiceURL, singleLogoutServiceURL, partnerName);
		}

		/// <summary>
		/// Export entity descriptor metadata from a local identity provider configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="x509Certificates">The local identity provider certificates.</param>
		/// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner service provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner service provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(SAMLConfiguration samlConfiguration, IList<X509Certificate2> x509Certificates, string singleSignOnServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = null;
			
			if (!String.IsNullOrEmpty(partnerName))
			{
				partnerServiceProviderConfiguration = samlConfiguration.GetPartnerServiceProvider(partnerName);
			}
			
			return Export(samlConfiguration.LocalIdentityProviderConfiguration, x509Certificates, singleSignOnServiceURL, singleLogoutServiceURL, partnerServiceProviderConfiguration);
		}

		/// <summary>
		/// Export entity descriptor metadata for a specified configuration name.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="x509Certificate">The local identity provider certificate.</param>
		/// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner service provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner service provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(string configurationName, X509Certificate2 x509Certificate, string singleSignOnServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			return Export(configurationName, CreateCertificateList(x509Certificate), singleSignOnServiceURL, singleLogoutServiceURL, partnerName);
		}
		
		/// <summary>
		/// Export entity descriptor metadata for a specified configuration name.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="x509Certificates">The local identity provider certificates.</param>
		/// <param name="singleSignOnServiceURL">The single sign-on service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner service provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner service provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(string configurationName, IList<X509Certificate2> x509Certificates, string singleSignOnServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			// Ensure initialized.
			SAMLController.Initialize();

			// Resolve the configurations for the specified configuration name.
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = null;
			
			if (!String.IsNullOrEmpty(partnerName))
			{
				partnerServiceProviderConfiguration = SAMLController.ConfigurationResolver.GetPartnerServiceProviderConfiguration(configurationName, partnerName);
			}
			
			return Export(SAMLController.ConfigurationResolver.GetLocalIdentityProviderConfiguration(configurationName), x509Certificates, singleSignOnServiceURL, singleLogoutServiceURL, partnerServiceProviderConfiguration);
		}

		/// <summary>
		/// Exports entity descriptor metadata from a local service provider configuration.
		/// </summary>
		/// <param name="localServiceProviderConfiguration">The local service provider configuration.</param>
		/// <param name="signatureCertificate">The local service provider signature certificate.</param>
		/// <param name="encryptionCertificate">The local service provider encryption certificate.</param>
		/// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerIdentityProviderConfiguration">The optional partner identity provider configuration. The value may be null.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner identity provider configuration allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(LocalServiceProviderConfiguration localServiceProviderConfiguration, X509Certificate2 signatureCertificate, X509Certificate2 encryptionCertificate, string assertionConsumerServiceURL, string singleLogoutServiceURL, PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
		{
			return Export(localServiceProviderConfiguration, CreateCertificateList(signatureCertificate), CreateCertificateList(encryptionCertificate), assertionConsumerServiceURL, singleLogoutServiceURL, partnerIdentityProviderConfiguration);
		}

		/// <summary>
		/// Exports entity descriptor metadata from a local service provider configuration.
		/// </summary>
		/// <param name="localServiceProviderConfiguration">The local service provider configuration.</param>
		/// <param name="signatureCertificates">The local service provider signature certificates.</param>
		/// <param name="encryptionCertificates">The local service provider encryption certificate.</param>
		/// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerIdentityProviderConfiguration">The optional partner identity provider configuration. The value may be null.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner identity provider configuration allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(LocalServiceProviderConfiguration localServiceProviderConfiguration, IList<X509Certificate2> signatureCertificates, IList<X509Certificate2> encryptionCertificates, string assertionConsumerServiceURL, string singleLogoutServiceURL, PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
		{
			if (localServiceProviderConfiguration == null)
			{
				throw new SAMLConfigurationException("There is no local service provider configuration to export.");
			}

			// Create the entity descriptor.
			EntityDescriptor result = new EntityDescriptor();
			result.EntityID = new EntityIDType(localServiceProviderConfiguration.Name);
						
			// Create the SP SSO descriptor.
			SPSSODescriptor spSsoDescriptor = new SPSSODescriptor();
			spSsoDescriptor.ProtocolSupportEnumeration = "urn:oasis:names:tc:SAML:2.0:protocol";

			if (partnerIdentityProviderConfiguration != null)
			{
				spSsoDescriptor.AuthnRequestsSigned = partnerIdentityProviderConfiguration.SignAuthnRequest;
				spSsoDescriptor.WantAssertionsSigned = partnerIdentityProviderConfiguration.WantAssertionSigned;
			}

			// Add the signing and encryption certificates to the SP SSO descriptor.
			if (signatureCertificates != null)
			{
				foreach (var signatureCertificate in signatureCertificates)
				{
					spSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(signatureCertificate, "signing"));
				}
			}

			if (encryptionCertificates != null)
			{
				foreach (var encryptionCertificate in encryptionCertificates)
				{
					spSsoDescriptor.KeyDescriptors.Add(CreateKeyDescriptor(encryptionCertificate, "encryption"));
				}
			}
			
			// Add the name identifier formats to the SP SSO descriptor.
			if (partnerIdentityProviderConfiguration != null)
			{
				spSsoDescriptor.NameIDFormats.Add(partnerIdentityProviderConfiguration.NameIDFormat);
			}

			// Add the HTTP-POST binding to the SP SSO descriptor.
			spSsoDescriptor.AssertionConsumerServices.Add(new IndexedEndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", assertionConsumerServiceURL, null, 0, true));

			if (!String.IsNullOrEmpty(singleLogoutServiceURL))
			{
				// Add the HTTP-Redirect binding to the SP SSO descriptor.
				spSsoDescriptor.SingleLogoutServices.Add(new EndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect", singleLogoutServiceURL, null));

				// Add the HTTP-POST binding to the SP SSO descriptor.
				spSsoDescriptor.SingleLogoutServices.Add(new EndpointType("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST", singleLogoutServiceURL, null));
			}

			// Add the SP SSO descriptor to the entity descriptor.
			result.SPSSODescriptors.Add(spSsoDescriptor);

			return result;
		}

		/// <summary>
		/// Export entity descriptor metadata from a local service provider configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="signatureCertificate">The local service provider signature certificate.</param>
		/// <param name="encryptionCertificate">The local service provider encryption certificate.</param>
		/// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner identity provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner identity provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(SAMLConfiguration samlConfiguration, X509Certificate2 signatureCertificate, X509Certificate2 encryptionCertificate, string assertionConsumerServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			return Export(samlConfiguration, CreateCertificateList(signatureCertificate), CreateCertificateList(encryptionCertificate), assertionConsumerServiceURL, singleLogoutServiceURL, partnerName);
		}

		/// <summary>
		/// Export entity descriptor metadata from a local service provider configuration.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="signatureCertificates">The local service provider signature certificates.</param>
		/// <param name="encryptionCertificates">The local service provider encryption certificate.</param>
		/// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner identity provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner identity provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(SAMLConfiguration samlConfiguration, IList<X509Certificate2> signatureCertificates, IList<X509Certificate2> encryptionCertificates, string assertionConsumerServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = null;
			
			if (!String.IsNullOrEmpty(partnerName))
			{
				partnerIdentityProviderConfiguration = samlConfiguration.GetPartnerIdentityProvider(partnerName);
			}
			
			return Export(samlConfiguration.LocalServiceProviderConfiguration, signatureCertificates, encryptionCertificates, assertionConsumerServiceURL, singleLogoutServiceURL, partnerIdentityProviderConfiguration);
		}

		/// <summary>
		/// Export entity descriptor metadata for a specified configuration name.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="signatureCertificate">The local service provider signature certificate.</param>
		/// <param name="encryptionCertificate">The local service provider encryption certificate.</param>
		/// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner identity provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner identity provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(string configurationName, X509Certificate2 signatureCertificate, X509Certificate2 encryptionCertificate, string assertionConsumerServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			return Export(configurationName, CreateCertificateList(signatureCertificate), CreateCertificateList(encryptionCertificate), assertionConsumerServiceURL, singleLogoutServiceURL, partnerName);
		}

		/// <summary>
		/// Export entity descriptor metadata for a specified configuration name.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="signatureCertificates">The local service provider signature certificates.</param>
		/// <param name="encryptionCertificates">The local service provider encryption certificates.</param>
		/// <param name="assertionConsumerServiceURL">The assertion consumer service URL.</param>
		/// <param name="singleLogoutServiceURL">The single logout service URL.</param>
		/// <param name="partnerName">The partner identity provider name. Specify the value as null if not required.</param>
		/// <returns>The metadata.</returns>
		/// <remarks>
		/// The partner identity provider name allows key properties to be set to ensure, for example, exchanged identifiers are compatible.
		/// </remarks>
		public static EntityDescriptor Export(string configurationName, IList<X509Certificate2> signatureCertificates, IList<X509Certificate2> encryptionCertificates, string assertionConsumerServiceURL, string singleLogoutServiceURL, string partnerName)
		{
			// Ensure initialized.
			SAMLController.Initialize();

			// Resolve the configurations for the specified configuration name.
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = null;
			
			if (!String.IsNullOrEmpty(partnerName))
			{
				partnerIdentityProviderConfiguration = SAMLController.ConfigurationResolver.GetPartnerIdentityProviderConfiguration(configurationName, partnerName);
			}
			
			return Export(SAMLController.ConfigurationResolver.GetLocalServiceProviderConfiguration(configurationName), signatureCertificates, encryptionCertificates, assertionConsumerServiceURL, singleLogoutServiceURL, partnerIdentityProviderConfiguration);
		}
	}
}
