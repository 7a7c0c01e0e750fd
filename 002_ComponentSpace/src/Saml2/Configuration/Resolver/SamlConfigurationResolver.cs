namespace ComponentSpace.Saml2.Configuration.Resolver
{
	using ComponentSpace.Saml2.Configuration.Serialization;
	using ComponentSpace.Saml2.Exceptions;
	using Microsoft.Extensions.Options;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.Threading.Tasks;

	/// <summary>
	/// Provides access to the SAML configuration.
	/// </summary>
	public class SamlConfigurationResolver : AbstractSamlConfigurationResolver
	{
		/// <summary>
		/// Initialize an instance of the <see cref="SamlConfigurationResolver"/> class.
		/// </summary>
		/// <param name="samlConfigurations">The configuration.</param>
		public SamlConfigurationResolver(IOptionsMonitor<SamlConfigurations> samlConfigurations)
		{
			this.samlConfigurations = samlConfigurations.CurrentValue;
		}

		/// <summary>
		/// Gets whether a local identity provider is configured.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is whether a local identity provider is configured.
		/// </returns>
		public override Task<bool> IsLocalIdentityProviderAsync(string? configurationName = null)
		{
			return Task.FromResult(GetConfiguration(configurationName).LocalIdentityProviderConfiguration != null);
		}

		/// <summary>
		/// Gets whether a local service provider is configured.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is whether a local service provider is configured.
		/// </returns>
		public override Task<bool> IsLocalServiceProviderAsync(string? configurationName = null)
		{
			return Task.FromResult(GetConfiguration(configurationName).LocalServiceProviderConfiguration != null);
		}

		/// <summary>
		/// Gets the local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the local identity provider configuration.
		/// </returns>
		public override Task<LocalIdentityProviderConfiguration> GetLocalIdentityProviderConfigurationAsync(string? configurationName = null)
		{
			var configuration = GetConfiguration(configurationName).LocalIdentityProviderConfiguration;

			if (configuration == null)
			{
				throw new SamlConfigurationException("A local identity provider is not configured.");
			}

			return Task.FromResult(configuration);
		}

		/// <summary>
		/// Gets the local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the local service provider configuration.
		/// </returns>
		public override Task<LocalServiceProviderConfiguration> GetLocalServiceProviderConfigurationAsync(string? configurationName = null)
		{
			var configuration = GetConfiguration(configurationName).LocalServiceProviderConfiguration;

			if (configuration == null)
			{
				throw new SamlConfigurationException("A local service provider is not configured.");
			}

			return Task.FromResult(configuration);
		}

		/// <summary>
		/// Gets the partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner identity provider name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the partner identity provider configuration.
		/// </returns>
		public override Task<PartnerIdentityProviderConfiguration> GetPartnerIdentityProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			var configuration = GetConfiguration(configurationName);

			if (configuration.PartnerIdentityProviderConfigurations == null ||
				configuration.PartnerIdentityProviderConfigurations.Count == 0)
			{
				throw new SamlConfigurationException("No partner identity providers have been configured.");
			}

			if (string.IsNullOrEmpty(partnerName) == true)
			{
				if (configuration.PartnerIdentityProviderConfigurations.Count != 1)
				{
					throw new SamlConfigurationException("Multiple partner identity providers are configured so the partner identity provider name must be specified.");
				}

				return Task.FromResult(configuration.PartnerIdentityProviderConfigurations[0]);
			}

			var partnerIdentityProviderConfiguration = configuration.PartnerIdentityProviderConfigurations.FirstOrDefault(
				p => partnerName.Equals(p.Name, StringComparison.OrdinalIgnoreCase));

			if (partnerIdentityProviderConfiguration != null)
			{
				return Task.FromResult(partnerIdentityProviderConfiguration);
			}

			throw new SamlConfigurationException("The partner identity provider " + partnerName + " is not configured.");
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">The partner service provider name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the partner service provider configuration.
		/// </returns>
		public override Task<PartnerServiceProviderConfiguration> GetPartnerServiceProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			var configuration = GetConfiguration(configurationName);

			if (configuration.PartnerServiceProviderConfigurations == null ||
				configuration.PartnerServiceProviderConfigurations.Count == 0)
			{
				throw new SamlConfigurationException("No partner service providers have been configured.");
			}

			if (string.IsNullOrEmpty(partnerName) == true)
			{
				if (configuration.PartnerServiceProviderConfigurations.Count != 1)
				{
					throw new SamlConfigurationException("Multiple partner service providers are configured so the partner service provider name must be specified.");
				}

				return Task.FromResult(configuration.PartnerServiceProviderConfigurations[0]);
			}

			var partnerServiceProviderConfiguration = configuration.PartnerServiceProviderConfigurations.FirstOrDefault(
				p => partnerName.Equals(p.Name, StringComparison.OrdinalIgnoreCase));

			if (partnerServiceProviderConfiguration != null)
			{
				return Task.FromResult(partnerServiceProviderConfiguration);
			}

			throw new SamlConfigurationException("The partner service provider " + partnerName + " is not configured.");
		}

		/// <summary>
		/// Gets the names of the configured partner identity providers.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the names of the configured partner identity providers.
		/// </returns>
		public override Task<IList<string>> GetPartnerIdentityProviderNamesAsync(string? configurationName = null)
		{
			return Task.FromResult<IList<string>>(GetConfiguration(configurationName).PartnerIdentityProviderConfigurations!.Select(p => p.Name!).ToList());
		}

		/// <summary>
		/// Gets the names of the configured partner service providers.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// A <see cref="Task"/> representing the asynchronous operation.
		/// The task result is the names of the configured partner service providers.
		/// </returns>
		public override Task<IList<string>> GetPartnerServiceProviderNamesAsync(string? configurationName = null)
		{
			return Task.FromResult<IList<string>>(GetConfiguration(configurationName).PartnerServiceProviderConfigurations!.Select(p => p.Name!).ToList());
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// Serialize the configuration with all settings.
			string s = ConfigurationSerializer.Serialize(this.samlConfigurations, "SAML", true);

			// Mask the passwords.
			var rx1 = new Regex("(?<=\"Password\": \")[^\"]*");
			s = rx1.Replace(s, "********");

			// Mask the XML strings.
			var rx2 = new Regex("(?<=\"String\": \")[^\"]*");
			s = rx2.Replace(s, "********");

			return s;
		}

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>The configuration.</returns>
		/// <exception cref="SamlConfigurationException">
		/// SamlConfigurationException - SAML configuration exception
		/// </exception>
		private SamlConfiguration GetConfiguration(string? configurationName)
		{
			if (this.samlConfigurations.Configurations == null ||
				this.samlConfigurations.Configurations.Count == 0)
			{
				throw new SamlConfigurationException("A SAML configuration hasn't been specified.");
			}

			// If there's only one configuration use it.
			if (this.samlConfigurations.Configurations.Count == 1)
			{
				return this.samlConfigurations.Configurations[0];
			}

			// Multiple configurations exist so a configuration name must be supplied.
			if (string.IsNullOrEmpty(configurationName) == true)
			{
				throw new SamlConfigurationException("Multiple SAML configurations exist but a configuration name hasn't been specified.");
			}

			var configuration = this.samlConfigurations.Configurations.FirstOrDefault(c => c.Name == configurationName);

			if (configuration == null)
			{
				throw new SamlConfigurationException("A SAML configuration with the name " + configurationName + " couldn't be found.");
			}

			return configuration;
		}

		// Instance fields.
		private SamlConfigurations samlConfigurations;
	}
}
