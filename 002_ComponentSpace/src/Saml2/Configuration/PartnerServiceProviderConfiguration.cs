using Newtonsoft.Json;
using System.ComponentModel;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the partner service provider configuration.
	/// </summary>
	public class PartnerServiceProviderConfiguration : PartnerProviderConfiguration
	{
		private static readonly TimeSpan defaultAssertionLifeTime = new TimeSpan(0, 3, 0);

		/// <summary>
		/// True to require the authentication request be signed.
		/// </summary>
		[DefaultValue(true)]
		public bool WantAuthnRequestSigned { get; set; } = true;

		/// <summary>
		/// True to sign the SAML response.
		/// </summary>
		public bool SignSamlResponse { get; set; }

		/// <summary>
		/// True to sign the SAML assertion.
		/// </summary>
		[DefaultValue(true)]
		public bool SignAssertion { get; set; } = true;

		/// <summary>
		/// True to encrypt the SAML assertion.
		/// </summary>
		public bool EncryptAssertion { get; set; }

		/// <summary>
		/// True to encrypt the NameID.
		/// </summary>
		public bool EncryptNameID { get; set; }

		/// <summary>
		/// The assertion life-time.
		/// <remarks>
		/// The default value is 3 minutes.
		/// </remarks>
		/// </summary>
		[DefaultValue(typeof(TimeSpan), "00:03:00")]
		public TimeSpan AssertionLifeTime { get; set; } = defaultAssertionLifeTime;

		/// <summary>
		/// The authentication context.
		/// </summary>
		public string AuthnContext { get; set; }

		/// <summary>
		/// The relay state.
		/// </summary>
		public string RelayState { get; set; }

		/// <summary>
		/// The assertion consumer service URL.
		/// </summary>
		public string AssertionConsumerServiceUrl { get; set; }

		/// <summary>
		/// The list of valid assertion consumer service URLs.
		/// </summary>
		public System.Collections.Generic.IList<string> ValidAssertionConsumerServiceUrls { get; set; }
	}
}
