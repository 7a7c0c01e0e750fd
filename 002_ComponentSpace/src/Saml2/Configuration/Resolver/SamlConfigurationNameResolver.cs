namespace ComponentSpace.Saml2.Configuration.Resolver
{
	using System.Threading.Tasks;

	/// <summary>
	/// Provides a mapping from issuer names to SAML configuration entity names.
	/// This can be subclassed to manipulate the configuration names, e.g. to URL decode MetaAlias partners.
	/// </summary>
	public class SamlConfigurationNameResolver : ISamlConfigurationNameResolver
	{
		/// <summary>
		/// Maps from the partner identity provider name to the SAML configuration entity name.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="issuerName">The issuer name.</param>
		/// <returns>The partner identity provider configuration entity name.</returns>
		public virtual Task<string?> GetPartnerIdentityProviderNameAsync(string? configurationName = null, string? issuerName = null)
		{
			return Task.FromResult(issuerName);
		}

		/// <summary>
		/// Maps from the partner service provider name to the SAML configuration entity name.
		/// </summary>
		/// <param name="configurationName">The configuration name.</param>
		/// <param name="issuerName">The issuer name.</param>
		/// <returns>The partner service provider configuration entity name.</returns>
		public virtual Task<string?> GetPartnerServiceProviderNameAsync(string? configurationName = null, string? issuerName = null)
		{
			return Task.FromResult(issuerName);
		}
	}
}
