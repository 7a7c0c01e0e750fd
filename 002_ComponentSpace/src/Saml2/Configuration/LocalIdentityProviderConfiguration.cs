using Newtonsoft.Json;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the local identity provider configuration.
	/// </summary>
	public class LocalIdentityProviderConfiguration : LocalProviderConfiguration
	{
		/// <summary>
		/// The local identity provider's single sign-on service URL.
		/// </summary>
		public string SingleSignOnServiceUrl { get; set; }
	}
}
