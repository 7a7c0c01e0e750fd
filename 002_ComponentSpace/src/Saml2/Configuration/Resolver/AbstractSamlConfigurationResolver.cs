namespace ComponentSpace.Saml2.Configuration.Resolver
{
    /// <summary>
    /// Abstract base class encapsulating functionality to resolve SAML configuration names
    /// and SAML configurations.
    /// <remarks>
    /// Derived classes override the virtual methods to resolve configuration names
    /// and configurations from specific deployment models.
    /// </remarks>
    /// </summary>
    public abstract class AbstractSamlConfigurationResolver : ISamlConfigurationResolver
	{
        /// <summary>
        /// Determines whether a local identity provider is configured.
        /// </summary>
        /// <param name="configurationName">The optional configuration name used to resolve
        /// the identity provider configuration.</param>
        /// <returns>True if the local identity provider is configured; otherwise false.</returns>
        public virtual Task<bool> IsLocalIdentityProviderAsync(string? configurationName = null)
        {
            return Task.FromResult(false);
        }

		/// <summary>
		/// Determines whether a local service provider is configured.
		/// </summary>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the service provider configuration.</param>
		/// <returns>True if the local service provider is configured; otherwise false.</returns>
		public virtual Task<bool> IsLocalServiceProviderAsync(string? configurationName = null)
		{
			return Task.FromResult(false);
		}

		/// <summary>
		/// Gets the local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the identity provider configuration.</param>
		/// <exception cref="Exceptions.SamlConfigurationException">If cannot find the identity provider configuration.</exception>
		/// <returns>The local identity provider configuration.</returns>
		public virtual Task<LocalIdentityProviderConfiguration> GetLocalIdentityProviderConfigurationAsync(string? configurationName = null)
        {
            throw new Exceptions.SamlConfigurationException("A local identity provider is not configured.");
        }

		/// <summary>
		/// Gets the local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the identity provider configuration.</param>
		/// <exception cref="Exceptions.SamlConfigurationException">If cannot find the identity provider configuration.</exception>
		/// <returns>The local service provider configuration.</returns>
		public virtual Task<LocalServiceProviderConfiguration> GetLocalServiceProviderConfigurationAsync(string? configurationName = null)
		{
			throw new Exceptions.SamlConfigurationException("A local service provider is not configured.");
		}

		/// <summary>
		/// Gets the partner identity provider configuration.
		/// </summary>
		/// <remarks>
		/// The partner name is typically the partner identity provider's SAML issuer. 
		/// </remarks>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the partner identity provider configuration.</param>
		/// <param name="partnerName">The partner name used to resolve the partner identity provider configuration.</param>
		/// <exception cref="Exceptions.SamlConfigurationException">If cannot find the partner identity provider configuration.</exception>
		/// <returns>The partner identity provider configuration for the specified partner name.</returns>
		public virtual Task<PartnerIdentityProviderConfiguration> GetPartnerIdentityProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
        {
            throw new Exceptions.SamlConfigurationException("The partner identity provider " + partnerName + " is not configured.");
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <remarks>
		/// The partner name is typically the partner service provider's SAML issuer.
		/// </remarks>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the partner service provider configuration.</param>
		/// <param name="partnerName">The partner name used to resolve the partner service provider configuration.</param>
		/// <exception cref="Exceptions.SamlConfigurationException">If cannot find the partner service provider configuration.</exception>
		/// <returns>The partner service provider configuration for the specified partner name.</returns>
		public virtual Task<PartnerServiceProviderConfiguration> GetPartnerServiceProviderConfigurationAsync(string? configurationName = null, string? partnerName = null)
		{
			throw new Exceptions.SamlConfigurationException("The partner service provider " + partnerName + " is not configured.");
		}

		/// <summary>
		/// Gets the names of the configured partner identity providers for the specified configuration.
		/// </summary>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the partner identity provider configuration.</param>
		/// <exception cref="Exceptions.SamlConfigurationException">If cannot find the partner identity provider configuration.</exception>
		/// <returns>The list of partner identity provider names configurated for the specified configuration.</returns>
		public virtual Task<IList<string>> GetPartnerIdentityProviderNamesAsync(string? configurationName = null)
		{
			throw new Exceptions.SamlConfigurationException("Partner identity providers are not configured.");
		}

		/// <summary>
		/// Gets the names of the configured partner service providers for the specified configuration.
		/// </summary>
		/// <param name="configurationName">The optional configuration name used to resolve
		/// the partner service provider configuration.</param>
		/// <exception cref="Exceptions.SamlConfigurationException">If cannot find the partner service provider configuration.</exception>
		/// <returns>The list of partner service provider names configurated for the specified configuration.</returns>
		public virtual Task<IList<string>> GetPartnerServiceProviderNamesAsync(string? configurationName = null)
		{
			throw new Exceptions.SamlConfigurationException("Partner service providers are not configured.");
		}
	}
}
