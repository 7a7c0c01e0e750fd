namespace ComponentSpace.SAML2.Configuration.Resolver
{
	using ComponentSpace.SAML2.Exceptions;

	/// <summary>
	/// Provides a sample implementation of the ISAMLConfigurationResolver.
	/// </summary>
	public class SAMLConfigurationResolver : AbstractSAMLConfigurationResolver
	{
		#region Private Fields
		private SAMLConfigurations samlConfigurations;
		#endregion

		/// <summary>
		/// Initializes a new instance of the SAMLConfigurationResolver class.
		/// </summary>
		/// <param name="samlConfigurations">The SAML configurations.</param>
		public SAMLConfigurationResolver(SAMLConfigurations samlConfigurations)
		{
			this.samlConfigurations = samlConfigurations;
		}

		/// <summary>
		/// Gets the local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>The local identity provider configuration.</returns>
		public override LocalIdentityProviderConfiguration GetLocalIdentityProviderConfiguration(string configurationName)
		{
			SAMLConfiguration samlConfiguration = samlConfigurations.GetConfiguration(configurationName);
			LocalIdentityProviderConfiguration localIdentityProviderConfiguration = samlConfiguration.LocalIdentityProviderConfiguration;

			if (localIdentityProviderConfiguration == null)
			{
				throw new SAMLConfigurationException("A local identity provider is not configured.");
			}

			return localIdentityProviderConfiguration;
		}

		/// <summary>
		/// Gets the local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>The local service provider configuration.</returns>
		public override LocalServiceProviderConfiguration GetLocalServiceProviderConfiguration(string configurationName)
		{
			SAMLConfiguration samlConfiguration = samlConfigurations.GetConfiguration(configurationName);
			LocalServiceProviderConfiguration localServiceProviderConfiguration = samlConfiguration.LocalServiceProviderConfiguration;

			if (localServiceProviderConfiguration == null)
			{
				throw new SAMLConfigurationException("A local service provider is not configured.");
			}

			return localServiceProviderConfiguration;
		}

		/// <summary>
		/// Gets the partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>The partner identity provider configuration.</returns>
		public override PartnerIdentityProviderConfiguration GetPartnerIdentityProviderConfiguration(string configurationName, string partnerName)
		{
			SAMLConfiguration samlConfiguration = samlConfigurations.GetConfiguration(configurationName);

			if (samlConfiguration.PartnerIdentityProviderConfigurations.Count == 0)
			{
				throw new SAMLConfigurationException("No partner identity providers have been configured.");
			}

			if (string.IsNullOrEmpty(partnerName))
			{
				if (samlConfiguration.PartnerIdentityProviderConfigurations.Count != 1)
				{
					throw new SAMLConfigurationException("Multiple partner identity providers are configured so the partner identity provider name must be specified.");
				}

				return samlConfiguration.PartnerIdentityProviderConfigurations[0];
			}

			foreach (PartnerIdentityProviderConfiguration fettedPartnerIdentityProviderConfiguration in samlConfiguration.PartnerIdentityProviderConfigurations)
			{
				if (partnerName.Equals(fettedPartnerIdentityProviderConfiguration.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					return fettedPartnerIdentityProviderConfiguration;
				}
			}

			throw new SAMLConfigurationException("The partner identity provider " + partnerName + " is not configured.");
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>The partner service provider configuration.</returns>
		public override PartnerServiceProviderConfiguration GetPartnerServiceProviderConfiguration(string configurationName, string partnerName)
		{
			SAMLConfiguration samlConfiguration = samlConfigurations.GetConfiguration(configurationName);

			if (samlConfiguration.PartnerServiceProviderConfigurations.Count == 0)
			{
				throw new SAMLConfigurationException("No partner service providers have been configured.");
			}

			if (string.IsNullOrEmpty(partnerName))
			{
				if (samlConfiguration.PartnerServiceProviderConfigurations.Count != 1)
				{
					throw new SAMLConfigurationException("Multiple partner service providers are configured so the partner service provider name must be specified.");
				}

				return samlConfiguration.PartnerServiceProviderConfigurations[0];
			}

			foreach (PartnerServiceProviderConfiguration fettedPartnerServiceProviderConfiguration in samlConfiguration.PartnerServiceProviderConfigurations)
			{
				if (partnerName.Equals(fettedPartnerServiceProviderConfiguration.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					return fettedPartnerServiceProviderConfiguration;
				}
			}

			throw new SAMLConfigurationException("The partner service provider " + partnerName + " is not configured.");
		}
	}
}
