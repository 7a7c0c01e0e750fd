/*
 * Builds a SAML metadata entity descriptor from the local provider configuration. The name-based
 * ExportAsync asks the resolver which local roles exist, loads the local identity provider and/or
 * service provider, and, when a partner name is given, loads that one partner, then calls the
 * configuration-based overload. That overload adds one exporter per local role to a
 * MetadataExporter. Each exporter gets the local URLs, certificates from the certificate manager,
 * and flags from the matched partner. It then sets the entity ID from the local provider name and
 * exports. While this runs the process working directory can be switched, and it is restored in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Certificates;

namespace ComponentSpace.Saml2.Metadata.Export
{
	/// <summary>
	/// Configuration to metadata class.
	/// </summary>
	public class ConfigurationToMetadata : IConfigurationToMetadata
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="samlConfigurationResolver">The SAML configuration resolver.</param>
		/// <param name="certificateManager">The certificate manager.</param>
		public ConfigurationToMetadata(
			ISamlConfigurationResolver samlConfigurationResolver,
			ICertificateManager certificateManager)
		{
			// The resolver is used only by the name-based ExportAsync; the certificate manager is
			// used only by the two private exporter builders.
			this.samlConfigurationResolver = samlConfigurationResolver;
			this.certificateManager = certificateManager;
		}

		/// <summary>
		/// Export a configuration to metadata.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner name. Null or empty exports all the partners.</param>
		/// <param name="workingDirectory">The current working directory to use or null to not change it.</param>
		/// <returns>The entity descriptor.</returns>
		public async Task<EntityDescriptor> ExportAsync(
			string configurationName = null,
			string partnerName = null,
			string workingDirectory = null)
		{
			// Locals and partners are added only when the resolver reports them. If the name is
			// neither an identity provider nor a service provider, both locals stay null, and
			// GetEntityID later fails with "A local identity or service provider name is
			// required".
			SamlConfiguration samlConfiguration = new SamlConfiguration { Name = configurationName };

			// The two role checks are independent, so a configuration that acts as both identity
			// provider and service provider gets both locals and both kinds of metadata.
			if (await samlConfigurationResolver.IsLocalIdentityProviderAsync(configurationName))
			{
				samlConfiguration.LocalIdentityProviderConfiguration = await samlConfigurationResolver.GetLocalIdentityProviderConfigurationAsync(configurationName);

				// Just load the nominated partner service provider configuration.
				if (!String.IsNullOrEmpty(partnerName))
				{
					// A partner service provider is looked up only while acting as identity
					// provider. A null result is skipped, so an unknown partner name exports
					// local-only settings rather than failing.
					PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = await samlConfigurationResolver.GetPartnerServiceProviderConfigurationAsync(configurationName, partnerName);

					if (partnerServiceProviderConfiguration != null)
					{
						samlConfiguration.Add(partnerServiceProviderConfiguration);
					}
				}
			}

			if (await samlConfigurationResolver.IsLocalServiceProviderAsync(configurationName))
			{
				samlConfiguration.LocalServiceProviderConfiguration = await samlConfigurationResolver.GetLocalServiceProviderConfigurationAsync(configurationName);

				// Just load the nominated partner identity provider configuration.
				if (!String.IsNullOrEmpty(partnerName))
				{
					// The same partnerName is used for both lookups, so one name can yield both a
					// partner service provider and a partner identity provider.
					PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = await samlConfigurationResolver.GetPartnerIdentityProviderConfigurationAsync(configurationName, partnerName);

					if (partnerIdentityProviderConfiguration != null)
					{
						samlConfiguration.Add(partnerIdentityProviderConfiguration);
					}
				}
			}

			// partnerName is passed on so the other overload can find, by name, the partner just
			// added. When it is empty no partners were loaded, and only local settings are
			// exported.
			return await ExportAsync(samlConfiguration, partnerName, workingDirectory);
		}

		/// <summary>
		/// Export a configuration to metadata.
		/// </summary>
		/// <param name="samlConfiguration">The SAML configuration.</param>
		/// <param name="partnerName">The partner name. Null or empty exports all the partners.</param>
		/// <param name="workingDirectory">The current working directory to use or null to not change it.</param>
		/// <returns>The entity descriptor.</returns>
		public async Task<EntityDescriptor> ExportAsync(
			SamlConfiguration samlConfiguration,
			string partnerName = null,
			string workingDirectory = null)
		{
			// Stays null unless the directory was actually changed, which lets finally restore
			// only what this call altered.
			string currentWorkingDirectory = null;

			try
			{
				// Change the current working directory.
				if (!String.IsNullOrEmpty(workingDirectory))
				{
					// The current directory is process-wide, so the original is captured before
					// switching and put back in finally.
					currentWorkingDirectory = Directory.GetCurrentDirectory();
					Directory.SetCurrentDirectory(workingDirectory);
				}

				MetadataExporter metadataExporter = new MetadataExporter();

				if (samlConfiguration.LocalIdentityProviderConfiguration != null)
				{
					PartnerServiceProviderConfiguration partnerServiceProviderConfiguration = null;

					if (!String.IsNullOrEmpty(partnerName))
					{
						if (samlConfiguration.PartnerServiceProviderConfigurations != null)
						{
							// Names match case-insensitively and the first match wins. With no
							// match the value stays null, and the identity provider exporter is
							// built from local settings alone.
							partnerServiceProviderConfiguration = samlConfiguration.PartnerServiceProviderConfigurations.FirstOrDefault(p => partnerName.Equals(p.Name, StringComparison.OrdinalIgnoreCase));

						}
					}

					// Each local role adds exactly one exporter, so the result holds at most one
					// identity provider and one service provider descriptor.
					metadataExporter.IdentityProviderMetadataExporters.Add(
						await ExportIdentityProviderMetadataAsync(
							samlConfiguration.LocalIdentityProviderConfiguration, partnerServiceProviderConfiguration));
				}

				if (samlConfiguration.LocalServiceProviderConfiguration != null)
				{
					PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = null;

					if (!String.IsNullOrEmpty(partnerName))
					{
						if (samlConfiguration.PartnerIdentityProviderConfigurations != null)
						{
							partnerIdentityProviderConfiguration = samlConfiguration.PartnerIdentityProviderConfigurations.FirstOrDefault(p => partnerName.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
						}
					}

					metadataExporter.ServiceProviderMetadataExporters.Add(
						await ExportServiceProviderMetadataAsync(
							samlConfiguration.LocalServiceProviderConfiguration, partnerIdentityProviderConfiguration));
				}

				// Set after the exporters are built. GetEntityID can throw, and that exception is
				// wrapped by the catch below.
				metadataExporter.EntityID = GetEntityID(samlConfiguration.LocalIdentityProviderConfiguration, samlConfiguration.LocalServiceProviderConfiguration);

				return metadataExporter.Export();
			}
			catch(Exception exception)
			{
				// Every failure in this block, including the SamlException from GetEntityID, is
				// rethrown as this SamlException, with the cause kept as the inner exception.
				throw new SamlException("The SAML configuration couldn't be exported.", exception);
			}
			finally
			{
				// Revert to original working directory.
				if (!String.IsNullOrEmpty(currentWorkingDirectory))
				{
					// Runs on both success and failure, so a failed export still leaves the
					// working directory as it was.
					Directory.SetCurrentDirectory(currentWorkingDirectory);
				}
			}
		}

		/// <summary>
		/// The partner may be null. The certificate manager receives it so it can pick signature
		/// certificates per partner. WantAuthnRequestsSigned is only ever set to true; otherwise it
		/// stays null, and IdentityProviderMetadataExporter omits it.
		/// </summary>
		private async Task<IdentityProviderMetadataExporter> ExportIdentityProviderMetadataAsync(
			LocalIdentityProviderConfiguration localIdentityProviderConfiguration,
			PartnerServiceProviderConfiguration partnerServiceProviderConfiguration)
		{
			IdentityProviderMetadataExporter identityProviderMetadataExporter = new IdentityProviderMetadataExporter
			{
				SignatureCertificates = await certificateManager.GetLocalIdentityProviderSignatureCertificatesAsync(localIdentityProviderConfiguration, partnerServiceProviderConfiguration),
				SingleSignOnServiceUrl = localIdentityProviderConfiguration.SingleSignOnServiceUrl,
				SingleLogoutServiceUrl = localIdentityProviderConfiguration.SingleLogoutServiceUrl,
				ArtifactResolutionServiceUrl = localIdentityProviderConfiguration.ArtifactResolutionServiceUrl
			};

			if (partnerServiceProviderConfiguration != null)
			{
				if (partnerServiceProviderConfiguration.WantAuthnRequestSigned)
				{
					identityProviderMetadataExporter.WantAuthnRequestsSigned = true;
				}

				if(!String.IsNullOrEmpty(partnerServiceProviderConfiguration.NameIDFormat))
				{
					// Assigns a new single-item list, so only the partner's NameID format is
					// advertised.
					identityProviderMetadataExporter.NameIdFormats = new List<string> { partnerServiceProviderConfiguration.NameIDFormat };
				}
			}

			return identityProviderMetadataExporter;
		}

		/// <summary>
		/// Like the identity provider builder, but it fetches both signature and encryption
		/// certificates for the local service provider, with the partner passed to the certificate
		/// manager.
		/// </summary>
		private async Task<ServiceProviderMetadataExporter> ExportServiceProviderMetadataAsync(
			LocalServiceProviderConfiguration localServiceProviderConfiguration,
			PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration)
		{
			ServiceProviderMetadataExporter serviceProviderMetadataExporter = new ServiceProviderMetadataExporter
			{
				SignatureCertificates = await certificateManager.GetLocalServiceProviderSignatureCertificatesAsync(localServiceProviderConfiguration, partnerIdentityProviderConfiguration),
				EncryptionCertificates = await certificateManager.GetLocalServiceProviderEncryptionCertificatesAsync(localServiceProviderConfiguration, partnerIdentityProviderConfiguration),
				AssertionConsumerServiceUrl = localServiceProviderConfiguration.AssertionConsumerServiceUrl,
				SingleLogoutServiceUrl = localServiceProviderConfiguration.SingleLogoutServiceUrl,
				ArtifactResolutionServiceUrl = localServiceProviderConfiguration.ArtifactResolutionServiceUrl
			};

			if (partnerIdentityProviderConfiguration != null)
			{
				// Copied unconditionally when a partner exists, even when null or empty, unlike
				// the flags below, which are only set when true.
				serviceProviderMetadataExporter.AssertionConsumerServiceBinding = partnerIdentityProviderConfiguration.AssertionConsumerServiceBinding;

				if (partnerIdentityProviderConfiguration.SignAuthnRequest)
				{
					// Left null unless the partner signs AuthnRequests.
					serviceProviderMetadataExporter.AuthnRequestsSigned = true;
				}

				if (partnerIdentityProviderConfiguration.WantAssertionSigned)
				{
					// Left null unless the partner wants signed assertions.
					serviceProviderMetadataExporter.WantAssertionsSigned = true;
				}

				if (!String.IsNullOrEmpty(partnerIdentityProviderConfiguration.NameIDFormat))
				{
					serviceProviderMetadataExporter.NameIdFormats = new List<string> { partnerIdentityProviderConfiguration.NameIDFormat };
				}
			}

			return serviceProviderMetadataExporter;
		}

		/// <summary>
		/// Chooses the entity ID from the identity provider name and falls back to the service
		/// provider name. When both are set they must be equal under ordinal, case-sensitive
		/// comparison. Examples: identity provider "A" and service provider "A" gives "A"; identity
		/// provider "A" and service provider "B" throws; identity provider null or "" and service
		/// provider "B" gives "B"; both missing throws.
		/// </summary>
		private string GetEntityID(
			LocalIdentityProviderConfiguration localIdentityProviderConfiguration,
			LocalServiceProviderConfiguration localServiceProviderConfiguration)
		{
			string entityID = null;

			if (localIdentityProviderConfiguration != null)
			{
				entityID = localIdentityProviderConfiguration.Name;
			}

			if (localServiceProviderConfiguration != null)
			{
				if (String.IsNullOrEmpty(entityID))
				{
					entityID = localServiceProviderConfiguration.Name;
				}
				else if (entityID != localServiceProviderConfiguration.Name)
				{
					throw new SamlException("The local identity and service provider names must match to be used as a SAML entity ID.");
				}
			}

			if (String.IsNullOrEmpty(entityID))
			{
				throw new SamlException("A local identity or service provider name is required for the SAML entity ID.");
			}

			return entityID;
		}

		/// <summary>
		/// Injected through the constructor and never reassigned.
		/// </summary>
		private readonly ISamlConfigurationResolver samlConfigurationResolver;
		private readonly ICertificateManager certificateManager;
	}
}
