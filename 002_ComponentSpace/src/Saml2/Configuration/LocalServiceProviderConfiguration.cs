using Newtonsoft.Json;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the local service provider configuration.
	/// </summary>
	public class LocalServiceProviderConfiguration : LocalProviderConfiguration
	{
		/// <summary>
		/// The local service provider's assertion consumer service URL used with SAML web SSO.
		/// </summary>
		public string AssertionConsumerServiceUrl { get; set; }
	}
}
