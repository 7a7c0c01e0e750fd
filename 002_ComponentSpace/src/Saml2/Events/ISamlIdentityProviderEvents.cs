using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;
using System;

namespace ComponentSpace.Saml2.Events
{
	/// <summary>
	/// Interface for SAML Local Identity Provider (IdP) events.
	/// </summary>
	public interface ISamlIdentityProviderEvents : ISamlProviderEvents
	{
		/// <summary>
		/// Gets or sets the OnAuthnRequestReceived event.
		/// </summary>
		Action<HttpContext, AuthnRequest, string> OnAuthnRequestReceived { get; set; }

		/// <summary>
		/// Gets or sets the OnSamlAssertionCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the SAML assertion has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, SamlAssertion, SamlAssertion> OnSamlAssertionCreated { get; set; }

		/// <summary>
		/// Gets or sets the OnSamlResponseCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the SAML response has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, SamlResponse, SamlResponse> OnSamlResponseCreated { get; set; }
	}
}
