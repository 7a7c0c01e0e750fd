using System.Collections.Generic;
using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Configuration.Resolver
{
	/// <summary>
	/// Interface for configuration resolvers.
	/// </summary>
	public interface ISamlConfigurationResolver
	{
		/// <summary>
		/// Determine whether the configuration relates to a local identity provider (IdP).
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <returns>True if the configuration relates to a local identity provider (IdP), otherwise false.</returns>
		Task<bool> IsLocalIdentityProviderAsync(string configurationName = null);

		/// <summary>
		/// Determine whether the configuration relates to a local service provider (SP).
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <returns>True if the configuration relates to a local service provider (SP), otherwise false.</returns>
		Task<bool> IsLocalServiceProviderAsync(string configurationName = null);

		/// <summary>
		/// Get the local identity provider (IdP) configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <returns>
		/// The local identity provider (IdP) configuration or null.
		/// </returns>
		Task<LocalIdentityProviderConfiguration> GetLocalIdentityProviderConfigurationAsync(string configurationName = null);

		/// <summary>
		/// Get the local service provider (SP) configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <returns>
		/// The local service provider (SP) configuration or null.
		/// </returns>
		Task<LocalServiceProviderConfiguration> GetLocalServiceProviderConfigurationAsync(string configurationName = null);

		/// <summary>
		/// Get the partner identity provider (IdP) configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="partnerName">The partner name.</param>
		/// <returns>
		/// The partner identity provider (IdP) configuration or null.
		/// </returns>
		Task<PartnerIdentityProviderConfiguration> GetPartnerIdentityProviderConfigurationAsync(string configurationName = null, string partnerName = null);

		/// <summary>
		/// Get the partner service provider (SP) configuration.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="partnerName">The partner name or null if there is only one partner service provider (SP).</param>
		/// <returns>
		/// The partner service provider (SP) configuration or null.
		/// </returns>
		Task<PartnerServiceProviderConfiguration> GetPartnerServiceProviderConfigurationAsync(string configurationName = null, string partnerName = null);

		/// <summary>
		/// Get the list of partner identity provider (IdP) names.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <returns>
		/// The list of partner identity provider (IdP) names.
		/// </returns>
		Task<IList<string>> GetPartnerIdentityProviderNamesAsync(string configurationName = null);

		/// <summary>
		/// Get the list of partner service provider (SP) names.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <returns>
		/// The list of partner service provider (SP) names.
		/// </returns>
		Task<IList<string>> GetPartnerServiceProviderNamesAsync(string configurationName = null);
	}
}
