using System.Threading.Tasks;

namespace ComponentSpace.Saml2.Configuration.Resolver
{
	/// <summary>
	/// Interface to resolve partner configuration names from the issuer name.
	/// </summary>
	/// <remarks>
	/// This is used when a message arrives without any indication of the partner
	/// configuration. In this case, the partner's issuer name is used
	/// to look up the partner identity provider (IdP) or partner service provider (SP) configuration name.
	/// </remarks>
	public interface ISamlConfigurationNameResolver
	{
		/// <summary>
		/// Get the partner identity provider (IdP) configuration name.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="issuerName">The partner's issuer name.</param>
		/// <returns>
		/// The partner identity provider (IdP) configuration name or null.
		/// </returns>
		Task<string> GetPartnerIdentityProviderNameAsync(string configurationName = null, string issuerName = null);

		/// <summary>
		/// Get the partner service provider (SP) configuration name.
		/// </summary>
		/// <param name="configurationName">The configuration name or null if there is only one instance.</param>
		/// <param name="issuerName">The partner's issuer name.</param>
		/// <returns>
		/// The partner service provider (SP) configuration name or null.
		/// </returns>
		Task<string> GetPartnerServiceProviderNameAsync(string configurationName = null, string issuerName = null);
	}
}
