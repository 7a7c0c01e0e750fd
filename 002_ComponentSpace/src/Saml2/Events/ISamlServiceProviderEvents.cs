using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;
using System;

namespace ComponentSpace.Saml2.Events
{
	/// <summary>
	/// Interface for SAML Local Service Provider (SP) events.
	/// </summary>
	public interface ISamlServiceProviderEvents : ISamlProviderEvents
	{
		/// <summary>
		/// Gets or sets the OnAuthnRequestCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the authn request has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, AuthnRequest, AuthnRequest> OnAuthnRequestCreated { get; set; }

		/// <summary>
		/// Gets or sets the OnSamlResponseReceived event.
		/// </summary>
		Action<HttpContext, SamlResponse, string> OnSamlResponseReceived { get; set; }

		/// <summary>
		/// Gets or sets the OnSamlAssertionReceived event.
		/// </summary>
		Action<HttpContext, SamlAssertion> OnSamlAssertionReceived{ get; set; }
	}
}
