/*
 * Turns SAML metadata XML into a SamlConfiguration that holds only partner configurations.
 * ImportAsync routes HTTP(S) locations to the URL loader and everything else to the file loader.
 * Both parse the XML and hand the root element to Import(XmlElement), which decides between an
 * entities descriptor and a single entity descriptor. Each entity descriptor is run through
 * MetadataImporter, and each identity provider or service provider importer it yields becomes a
 * partner named by the entity ID. Certificates are converted through the certificate importer.
 * Nested entities descriptors are imported recursively and merged into one configuration. Local
 * provider configurations are never set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Exceptions;

namespace ComponentSpace.Saml2.Metadata.Import
{
	/// <summary>
	/// Metadata to configuration class.
	/// </summary>
	public class MetadataToConfiguration : IMetadataToConfiguration
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="certificateImporter">The certificate importer.</param>
		/// <param name="samlHttpClient">The SAML HTTP client.</param>
		public MetadataToConfiguration(
			ICertificateImporter certificateImporter,
			SamlHttpClient samlHttpClient)
		{
			// The certificate importer converts X509 certificates into configuration certificates;
			// the HTTP client is used only by ImportUrlAsync.
			this.certificateImporter = certificateImporter;
			this.samlHttpClient = samlHttpClient;
		}

		/// <summary>
		/// Import metadata from a file into a configuration.
		/// </summary>
		/// <param name="fileName">The file name.</param>
		/// <returns>The SAML configuration.</returns>
		public Task<SamlConfiguration> ImportFileAsync(
			string fileName)
		{
			try
			{
				// This explicit check gives a message naming the file. It is then caught below, so
				// callers see the outer "couldn't be imported" exception with this one as its
				// inner exception.
				if (!File.Exists(fileName))
				{
					throw new SamlException("The metadata file " + fileName + " doesn't exist.");
				}

				string xml = File.ReadAllText(fileName);

				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.PreserveWhitespace = true;
				xmlDocument.LoadXml(xml);

				// The method is not async, so all work, including any exception, happens during
				// the call itself. The finished result is only wrapped in a completed task.
				return Task.FromResult(Import(xmlDocument.DocumentElement));
			}
			catch (Exception exception)
			{
				throw new SamlException("The metadata file " + fileName + " couldn't be imported.", exception);
			}
		}

		/// <summary>
		/// Import metadata from a URL into a configuration.
		/// </summary>
		/// <param name="url">The metadata URL.</param>
		/// <returns>The SAML configuration.</returns>
		public async Task<SamlConfiguration> ImportUrlAsync(
			string url)
		{
			try
			{
				// HttpClient.GetStringAsync throws on a non-success status code; that exception is
				// wrapped below like any parse failure.
				string xml = await samlHttpClient.HttpClient.GetStringAsync(url);

				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.PreserveWhitespace = true;
				xmlDocument.LoadXml(xml);

				return Import(xmlDocument.DocumentElement);
			}
			catch (Exception exception)
			{
				throw new SamlException("The metadata at " + url + " couldn't be imported.", exception);
			}
		}

		/// <summary>
		/// Import metadata into a configuration.
		/// </summary>
		/// <param name="metadataLocation">The location of the metadata URL or file.</param>
		/// <returns>The SAML configuration.</returns>
		public async Task<SamlConfiguration> ImportAsync(
			string metadataLocation)
		{
			// Only absolute URIs with an http or https scheme go to the URL loader. Relative
			// paths, file URIs and other schemes fall through to ImportFileAsync with the original
			// string unchanged. Example: "metadata.xml" is not absolute, so it is read as a file.
			if (Uri.TryCreate(metadataLocation, UriKind.Absolute, out Uri uri))
			{
				if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
				{
					return await ImportUrlAsync(metadataLocation);
				}
			}

			return await ImportFileAsync(metadataLocation);
		}

		/// <summary>
		/// Import entity or entities descriptor into a configuration.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>The SAML configuration.</returns>
		public SamlConfiguration Import(XmlElement xmlElement)
		{
			// Any root that is not an entities descriptor is treated as an entity descriptor; its
			// constructor receives the element as is.
			if (EntitiesDescriptor.IsValid(xmlElement))
			{
				EntitiesDescriptor entitiesDescriptor = new EntitiesDescriptor(xmlElement);
				return Import(entitiesDescriptor);
			}
			else
			{
				EntityDescriptor entityDescriptor = new EntityDescriptor(xmlElement);
				return Import(entityDescriptor);
			}
		}

		/// <summary>
		/// Import entity descriptor into a configuration.
		/// </summary>
		/// <param name="entityDescriptor">The entity descriptor.</param>
		/// <returns>The SAML configuration.</returns>
		public SamlConfiguration Import(
			EntityDescriptor entityDescriptor)
		{
			SamlConfiguration samlConfiguration = new SamlConfiguration();
			MetadataImporter metadataImporter = new MetadataImporter();

			// Every identity provider and service provider importer produced here becomes its own
			// partner. An entity with both roles therefore yields two partners that share the
			// entity ID as their name.
			metadataImporter.Import(entityDescriptor);

			foreach (IdentityProviderMetadataImporter importer in metadataImporter.IdentityProviderMetadataImporters)
			{
				PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = Import(entityDescriptor.EntityID.Uri, importer);

				samlConfiguration.Add(partnerIdentityProviderConfiguration);
			}

			foreach (ServiceProviderMetadataImporter importer in metadataImporter.ServiceProviderMetadataImporters)
			{
				PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = Import(entityDescriptor.EntityID.Uri, importer);

				samlConfiguration.Add(partnerServiceProviderConfiguration);
			}

			return samlConfiguration;
		}

		/// <summary>
		/// Import entities descriptor into a configuration.
		/// </summary>
		/// <param name="entitiesDescriptor">The entities descriptor.</param>
		/// <returns>The SAML configuration.</returns>
		public SamlConfiguration Import(
			EntitiesDescriptor entitiesDescriptor)
		{
			// Recursion flattens the tree. Example: two entity descriptors plus a nested entities
			// descriptor holding one more gives three Import(EntityDescriptor) calls merged into
			// this single configuration.
			SamlConfiguration samlConfiguration = new SamlConfiguration();

			if (entitiesDescriptor.EntityDescriptors != null)
			{
				foreach (EntityDescriptor entityDescriptor in entitiesDescriptor.EntityDescriptors)
				{
					SamlConfiguration samlConfigurationTemp = Import(entityDescriptor);

					samlConfiguration.Add(samlConfigurationTemp.PartnerIdentityProviderConfigurations);
					samlConfiguration.Add(samlConfigurationTemp.PartnerServiceProviderConfigurations);
				}
			}

			if (entitiesDescriptor.EntitiesDescriptors != null)
			{
				foreach (EntitiesDescriptor entitiesDescriptorTemp in entitiesDescriptor.EntitiesDescriptors)
				{
					SamlConfiguration samlConfigurationTemp = Import(entitiesDescriptorTemp);

					samlConfiguration.Add(samlConfigurationTemp.PartnerIdentityProviderConfigurations);
					samlConfiguration.Add(samlConfigurationTemp.PartnerServiceProviderConfigurations);
				}
			}

			return samlConfiguration;
		}

		private PartnerIdentityProviderConfiguration Import(
			string entityID,
			IdentityProviderMetadataImporter identityProviderMetadataImporter)
		{
			// Name is set to the entity ID, so later partner lookups by name use the entity ID. A
			// missing WantAuthnRequestsSigned attribute yields false through GetValueOrDefault.
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = new PartnerIdentityProviderConfiguration
			{
				Name = entityID,
				PartnerCertificates = ImportCertificates(identityProviderMetadataImporter),
				SingleSignOnServiceUrl = identityProviderMetadataImporter.SingleSignOnServiceUrl,
				SingleLogoutServiceUrl = identityProviderMetadataImporter.SingleLogoutServiceUrl,
				SingleLogoutServiceResponseUrl = identityProviderMetadataImporter.SingleLogoutServiceResponseUrl,
				ArtifactResolutionServiceUrl = identityProviderMetadataImporter.ArtifactResolutionServiceUrl,
				SignAuthnRequest = identityProviderMetadataImporter.WantAuthnRequestsSigned.GetValueOrDefault(),
			};

			// Assigned only when the metadata named a binding; otherwise the configuration keeps
			// the value it was created with.
			if (!String.IsNullOrEmpty(identityProviderMetadataImporter.SingleSignOnServiceBinding))
			{
				partnerIdentityProviderConfiguration.SingleSignOnServiceBinding = identityProviderMetadataImporter.SingleSignOnServiceBinding;
			}

			if (!String.IsNullOrEmpty(identityProviderMetadataImporter.SingleLogoutServiceBinding))
			{
				partnerIdentityProviderConfiguration.SingleLogoutServiceBinding = identityProviderMetadataImporter.SingleLogoutServiceBinding;
			}

			return partnerIdentityProviderConfiguration;
		}

		private PartnerServiceProviderConfiguration Import(
			string entityID,
			ServiceProviderMetadataImporter serviceProviderMetadataImporter)
		{
			// AuthnRequestsSigned maps to WantAuthnRequestSigned and WantAssertionsSigned maps to
			// SignAssertion. An absent attribute becomes false.
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = new PartnerServiceProviderConfiguration
			{
				Name = entityID,
				PartnerCertificates = ImportCertificates(serviceProviderMetadataImporter),
				AssertionConsumerServiceUrl = serviceProviderMetadataImporter.AssertionConsumerServiceUrl,
				SingleLogoutServiceUrl = serviceProviderMetadataImporter.SingleLogoutServiceUrl,
				SingleLogoutServiceResponseUrl = serviceProviderMetadataImporter.SingleLogoutServiceResponseUrl,
				ArtifactResolutionServiceUrl = serviceProviderMetadataImporter.ArtifactResolutionServiceUrl,
				WantAuthnRequestSigned = serviceProviderMetadataImporter.AuthnRequestsSigned.GetValueOrDefault(),
				SignAssertion = serviceProviderMetadataImporter.WantAssertionsSigned.GetValueOrDefault(),
			};

			// If assertions aren't to be signed, sign the SAML response instead.
			if (!partnerServiceProviderConfiguration.SignAssertion)
			{
				// Ensures a signature is always configured. Example: WantAssertionsSigned absent
				// gives SignAssertion false, so SignSamlResponse becomes true; when it is true,
				// SignSamlResponse is left as initialised.
				partnerServiceProviderConfiguration.SignSamlResponse = true;
			}

			if (!String.IsNullOrEmpty(serviceProviderMetadataImporter.AssertionConsumerServiceBinding))
			{
				partnerServiceProviderConfiguration.AssertionConsumerServiceBinding = serviceProviderMetadataImporter.AssertionConsumerServiceBinding;
			}

			if (!String.IsNullOrEmpty(serviceProviderMetadataImporter.SingleLogoutServiceBinding))
			{
				partnerServiceProviderConfiguration.SingleLogoutServiceBinding = serviceProviderMetadataImporter.SingleLogoutServiceBinding;
			}

			return partnerServiceProviderConfiguration;
		}

		/// <summary>
		/// Converts certificates in the order encryption, signature, then dual-purpose. The first
		/// two groups get Use set to the enum name; dual-purpose certificates keep whatever Use the
		/// certificate importer returned.
		/// </summary>
		private IList<Certificate> ImportCertificates(
			ProviderMetadataImporter metadataImporter)
		{
			IList<Certificate> certificates = new List<Certificate>();

			foreach (X509Certificate2 x509Certificate in metadataImporter.EncryptionCertificates)
			{
				Certificate certificate = certificateImporter.Import(x509Certificate);
				certificate.Use = Certificate.CertificateUse.Encryption.ToString();

				certificates.Add(certificate);
			}

			foreach (X509Certificate2 x509Certificate in metadataImporter.SignatureCertificates)
			{
				Certificate certificate = certificateImporter.Import(x509Certificate);
				certificate.Use = Certificate.CertificateUse.Signature.ToString();

				certificates.Add(certificate);
			}

			foreach (X509Certificate2 x509Certificate in metadataImporter.DualPurposeCertificates)
			{
				Certificate certificate = certificateImporter.Import(x509Certificate);

				// No Use is assigned, because a dual-purpose certificate came from a key
				// descriptor whose use was neither "encryption" nor "signing".
				certificates.Add(certificate);
			}

			return certificates;
		}

		/// <summary>
		/// Injected through the constructor and never reassigned.
		/// </summary>
		private readonly ICertificateImporter certificateImporter;
		private readonly SamlHttpClient samlHttpClient;
	}
}
