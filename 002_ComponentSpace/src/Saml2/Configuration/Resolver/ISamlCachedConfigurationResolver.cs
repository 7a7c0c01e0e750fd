using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Configuration.Resolver
{
	/// <summary>
	/// Interface for cached configuration resolvers.
	/// </summary>
	/// <remarks>
	/// A cached configuration resolver provides caching support and can therefore have its
	/// configuration refreshed.
	/// </remarks>
	public interface ISamlCachedConfigurationResolver : ISamlConfigurationResolver
	{
		/// <summary>
		/// Remove the local identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		Task RemoveLocalIdentityProviderConfigurationAsync(string configurationName = null);

		/// <summary>
		/// Remove the local service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		Task RemoveLocalServiceProviderConfigurationAsync(string configurationName = null);

		/// <summary>
		/// Remove the partner identity provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="partnerName">The partner name.</param>
		Task RemovePartnerIdentityProviderConfigurationAsync(string configurationName = null, string partnerName = null);

		/// <summary>
		/// Remove the partner service provider configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="partnerName">The partner name.</param>
		Task RemovePartnerServiceProviderConfigurationAsync(string configurationName = null, string partnerName = null);
	}
}
