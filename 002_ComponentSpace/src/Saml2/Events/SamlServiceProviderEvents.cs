using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;
using System;

namespace ComponentSpace.Saml2.Events
{
  /// <summary>
  /// A class that encapsulates the events raised by an ASP.NET core SAML service provider.
  /// </summary>
  public class SamlServiceProviderEvents : SamlProviderEvents, ISamlServiceProviderEvents
  {
    /// <summary>
    /// The event raised after creating a SAML authentication request, before signing it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the authentication request, e.g. set requested attributes.
    /// 
    /// Read authentication request information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, AuthnRequest, AuthnRequest> OnAuthnRequestCreated { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML response.
    /// </summary>
    /// <remarks>
    /// Read response information from the response.
    /// </remarks>
    public Action<HttpContext, SamlResponse, string> OnSamlResponseReceived { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML assertion.
    /// </summary>
    /// <remarks>
    /// Read assertion information from the argument or access via the current response.
    /// </remarks>
    public Action<HttpContext, SamlAssertion> OnSamlAssertionReceived { get; set; }
  }
}
