namespace ComponentSpace.SAML2.Configuration.Resolver
{
	/// <summary>
	/// Defines the interface for a SAML configuration resolver.
	/// </summary>
	public interface ISAMLConfigurationResolver
	{
		/// <summary>
		/// Gets a local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The SAML configuration name.</param>
		/// <returns>The local configuration or null.</returns>
		LocalIdentityProviderConfiguration GetLocalIdentityProviderConfiguration(string configurationName);

		/// <summary>
		/// Gets a local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The SAML configuration name.</param>
		/// <returns>The local configuration or null.</returns>
		LocalServiceProviderConfiguration GetLocalServiceProviderConfiguration(string configurationName);

		/// <summary>
		/// Gets a partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The SAML configuration name.</param>
		/// <param name="partnerName">The partner name.</param>
		/// <returns>The partner configuration or null.</returns>
		PartnerIdentityProviderConfiguration GetPartnerIdentityProviderConfiguration(string configurationName, string partnerName);

		/// <summary>
		/// Gets a partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The SAML configuration name.</param>
		/// <param name="partnerName">The partner name.</param>
		/// <returns>The partner configuration or null.</returns>
		PartnerServiceProviderConfiguration GetPartnerServiceProviderConfiguration(string configurationName, string partnerName);
	}
}
