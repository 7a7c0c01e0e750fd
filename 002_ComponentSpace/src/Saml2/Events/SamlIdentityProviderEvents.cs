using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;
using System;

namespace ComponentSpace.Saml2.Events
{
  /// <summary>
  /// A class that encapsulates the events raised by an ASP.NET core SAML identity provider.
  /// </summary>
  public class SamlIdentityProviderEvents : SamlProviderEvents, ISamlIdentityProviderEvents
  {
    /// <summary>
    /// The event raised after receiving a SAML authentication request.
    /// </summary>
    /// <remarks>
    /// Read authentication request information from the request.
    /// </remarks>
    public Action<HttpContext, AuthnRequest, string> OnAuthnRequestReceived { get; set; }

    /// <summary>
    /// The event raised after creating a SAML assertion, before signing and encrypting it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the assertion.
    /// 
    /// Read assertion information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, SamlAssertion, SamlAssertion> OnSamlAssertionCreated { get; set; }

    /// <summary>
    /// The event raised after creating a SAML response, before signing and encrypting it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the response.
    /// 
    /// Read response information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, SamlResponse, SamlResponse> OnSamlResponseCreated { get; set; }
  }
}
