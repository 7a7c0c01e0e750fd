using System.ComponentModel;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the partner identity provider configuration.
	/// </summary>
	public class PartnerIdentityProviderConfiguration : PartnerProviderConfiguration
	{
		/// <summary>
		/// The single sign-on service binding used to send authentication requests to the partner identity provider.
		/// </summary>
		[DefaultValue("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")]
		public string SingleSignOnServiceBinding { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";

		/// <summary>
		/// True if the authentication request must be signed.
		/// </summary>
		[DefaultValue(true)]
		public bool SignAuthnRequest { get; set; } = true;

		/// <summary>
		/// The single sign-on service URL used to send authentication requests.
		/// </summary>
		public string SingleSignOnServiceUrl { get; set; }

		/// <summary>
		/// True to force the partner identity provider to authenticate.
		/// </summary>
		public bool ForceAuthn { get; set; }

		/// <summary>
		/// True to require the SAML response be signed.
		/// </summary>
		public bool WantSamlResponseSigned { get; set; }

		/// <summary>
		/// True to require the SAML assertion be signed.
		/// </summary>
		public bool WantAssertionSigned { get; set; }

		/// <summary>
		/// True to require SAML signed assertions or a signed SAML response.
		/// </summary>
		[DefaultValue(true)]
		public bool WantAssertionOrResponseSigned { get; set; } = true;

		/// <summary>
		/// True to require the SAML assertion be encrypted.
		/// </summary>
		public bool WantAssertionEncrypted { get; set; }

		/// <summary>
		/// True to require the SAML NameID be encrypted.
		/// </summary>
		public bool WantNameIDEncrypted { get; set; }

		/// <summary>
		/// The name/identifier of the authenticating provider as communicated to the partner identity provider as part of a SAML authentication request.
		/// </summary>
		public string ProviderName { get; set; }

		/// <summary>
		/// The list of permitted SAML authentication contexts to send to the partner identity provider as part of a SAML authentication request.
		/// </summary>
		public System.Collections.Generic.IList<string> RequestedAuthnContexts { get; set; }

		/// <summary>
		/// The comparison to use with the SAML authentication request: exact, minimum, better or maximum.
		/// </summary>
		public string RequestedAuthnContextComparison { get; set; }

		/// <summary>
		/// The expected SAML authentication context to match against the context in the SAML assertion.
		/// </summary>
		public string ExpectedAuthnContext { get; set; }

		/// <summary>
		/// True to disable partner identity provider-initiated SSO.
		/// </summary>
		public bool DisableIdPInitiatedSso { get; set; }

		/// <summary>
		/// True to disable assertion replay check.
		/// </summary>
		public bool DisableAssertionReplayCheck { get; set; }

		/// <summary>
		/// True to disable recipient check.
		/// </summary>
		public bool DisableRecipientCheck { get; set; }

		/// <summary>
		/// True to disable audience restriction check.
		/// </summary>
		public bool DisableAudienceRestrictionCheck { get; set; }

		/// <summary>
		/// True to disable authentication context check.
		/// </summary>
		public bool DisableAuthnContextCheck { get; set; }
	}
}
