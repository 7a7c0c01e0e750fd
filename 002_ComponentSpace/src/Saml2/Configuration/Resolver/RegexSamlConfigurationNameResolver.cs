using System.Text.RegularExpressions;

namespace ComponentSpace.Saml2.Configuration.Resolver
{
	/// <summary>
	/// Resolves partner configuration names by matching RegEx names.
	/// </summary>
	public class RegexSamlConfigurationNameResolver : ISamlConfigurationNameResolver
	{
		private ISamlConfigurationResolver samlConfigurationResolver;
		
		/// <summary>
		/// Initializes a new instance of the RegexSamlConfigurationNameResolver class.
		/// </summary>
		/// <param name="samlConfigurationResolver">Resolver to resolve SAML configurations.</param>
		public RegexSamlConfigurationNameResolver(ISamlConfigurationResolver samlConfigurationResolver)
		{
			this.samlConfigurationResolver = samlConfigurationResolver;
		}

		/// <summary>
		/// Gets the partner identity provider name for the specified issuer.
		/// </summary>
		/// <param name="configurationName">The optional configuration name.</param>
		/// <param name="issuerName">The issuer name.</param>
		/// <returns>The partner identity provider name.</returns>
		/// <exception cref="Exceptions.SamlConfigurationException">If no partner identity provider matches the issuer.</exception>
		public virtual async Task<string?> GetPartnerIdentityProviderNameAsync(string? configurationName = null, string? issuerName = null)
		{
			var partnerIdentityProviders = await samlConfigurationResolver.GetPartnerIdentityProviderNamesAsync(configurationName);

			// First, look for an exact name match.
			var partnerIdentityProviderName = partnerIdentityProviders.FirstOrDefault(n => n.Equals(issuerName, StringComparison.OrdinalIgnoreCase));

			if (!string.IsNullOrEmpty(partnerIdentityProviderName))
			{
				// Exact issuer match found.
				return partnerIdentityProviderName;
			}

			// Look for an RegEx name match.
			foreach (var name in partnerIdentityProviders)
			{
				// Check if the issuer matches the RegEx name.
				if (Regex.Match(issuerName!, name, RegexOptions.IgnoreCase).Success)
				{
					// RegEx issuer match found.
					return name;
				}
			}

			throw new Exceptions.SamlConfigurationException("The partner identity provider " + issuerName + " is not configured.");
		}

		/// <summary>
		/// Gets the partner service provider name for the specified issuer.
		/// </summary>
		/// <param name="configurationName">The optional configuration name.</param>
		/// <param name="issuerName">The issuer name.</param>
		/// <returns>The partner service provider name.</returns>
		/// <exception cref="Exceptions.SamlConfigurationException">If no partner service provider matches the issuer.</exception>
		public virtual async Task<string?> GetPartnerServiceProviderNameAsync(string? configurationName = null, string? issuerName = null)
		{
			var partnerServiceProviders = await samlConfigurationResolver.GetPartnerServiceProviderNamesAsync(configurationName);

			// First, look for an exact name match.
			var partnerServiceProviderName = partnerServiceProviders.FirstOrDefault(n => n.Equals(issuerName, StringComparison.OrdinalIgnoreCase));

			if (!string.IsNullOrEmpty(partnerServiceProviderName))
			{
				// Exact issuer match found.
				return partnerServiceProviderName;
			}

			// Look for an RegEx name match.
			foreach (var name in partnerServiceProviders)
			{
				// Check if the issuer matches the RegEx name.
				if (Regex.Match(issuerName!, name, RegexOptions.IgnoreCase).Success)
				{
					// RegEx issuer match found.
					return name;
				}
			}

			throw new Exceptions.SamlConfigurationException("The partner service provider " + issuerName + " is not configured.");
		}
	}
}
