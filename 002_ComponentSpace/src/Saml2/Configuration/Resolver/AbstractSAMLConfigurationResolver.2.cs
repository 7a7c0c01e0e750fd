namespace ComponentSpace.SAML2.Configuration.Resolver
{
	using ComponentSpace.SAML2.Exceptions;

	/// <summary>
	/// Provides a sample abstract implementation of the ISAMLConfigurationResolver for extending.
	/// </summary>
	public abstract class AbstractSAMLConfigurationResolver : ISAMLConfigurationResolver
	{
		#region ISAMLConfigurationResolver Members

		/// <summary>
		/// Gets the local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// The local identity provider configuration.
		/// </returns>
		public virtual LocalIdentityProviderConfiguration GetLocalIdentityProviderConfiguration(string configurationName)
		{
			throw new SAMLConfigurationException("A local identity provider is not configured.");
		}

		/// <summary>
		/// Gets the local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <returns>
		/// The local service provider configuration.
		/// </returns>
		public virtual LocalServiceProviderConfiguration GetLocalServiceProviderConfiguration(string configurationName)
		{
			throw new SAMLConfigurationException("A local service provider is not configured.");
		}

		/// <summary>
		/// Gets the partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>
		/// The partner identity provider configuration.
		/// </returns>
		public virtual PartnerIdentityProviderConfiguration GetPartnerIdentityProviderConfiguration(string configurationName, string partnerName)
		{
			throw new SAMLConfigurationException("The partner identity provider " + partnerName + " is not configured.");
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>
		/// The partner service provider configuration.
		/// </returns>
		public virtual PartnerServiceProviderConfiguration GetPartnerServiceProviderConfiguration(string configurationName, string partnerName)
		{
			throw new SAMLConfigurationException("The partner service provider " + partnerName + " is not configured.");
		}
		#endregion
	}
}
