using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;
using System;
using System.Xml;

namespace ComponentSpace.Saml2.Events
{
  /// <summary>
  /// A class that encapsulates the events raised by an ASP.NET core SAML provider.
  /// </summary>
  public abstract class SamlProviderEvents : ISamlProviderEvents
  {
    /// <summary>
    /// The event raised when the URL is about to be resolved.
    /// </summary>
    /// <remarks>
    /// The event supports the setting of the new URL to use based on environment 
    /// such as the browser user agent.
    /// </remarks>
    public Func<HttpContext, SamlEndpointType, string, string> OnResolveUrl { get; set; }

    /// <summary>
    /// The event raised before sending a SAML message.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the SAML message.
    /// </remarks>
    public Func<HttpContext, XmlElement, XmlElement> OnSendMessage { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML message.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the SAML message.
    /// </remarks>
    public Func<HttpContext, XmlElement, XmlElement> OnReceiveMessage { get; set; }

    /// <summary>
    /// The event raised after creating a SAML logout request, before signing and encrypting it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the logout request.
    /// 
    /// Read logout request information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, LogoutRequest, LogoutRequest> OnLogoutRequestCreated { get; set; }

    /// <summary>
    /// The event raised after creating a SAML logout response, before signing and encrypting it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the logout response.
    /// 
    /// Read logout response information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, LogoutResponse, LogoutResponse> OnLogoutResponseCreated { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML logout request.
    /// </summary>
    /// <remarks>
    /// Read logout request information from the request.
    /// </remarks>
    public Action<HttpContext, LogoutRequest, string> OnLogoutRequestReceived { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML logout response.
    /// </summary>
    /// <remarks>
    /// Read logout response information from the response.
    /// </remarks>
    public Action<HttpContext, LogoutResponse, string> OnLogoutResponseReceived { get; set; }

    /// <summary>
    /// The event raised after creating a SAML artifact resolve, before signing it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the artifact resolve.
    /// 
    /// Read artifact resolve information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, ArtifactResolve, ArtifactResolve> OnArtifactResolveCreated { get; set; }

    /// <summary>
    /// The event raised after creating a SAML artifact response, before signing it.
    /// </summary>
    /// <remarks>
    /// The event supports modification of the artifact response.
    /// 
    /// Read artifact response information from the argument or access via the current response.
    /// </remarks>
    public Func<HttpContext, ArtifactResponse, ArtifactResponse> OnArtifactResponseCreated { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML artifact resolve.
    /// </summary>
    /// <remarks>
    /// Read artifact resolve information from the request.
    /// </remarks>
    public Action<HttpContext, ArtifactResolve> OnArtifactResolveReceived { get; set; }

    /// <summary>
    /// The event raised after receiving a SAML artifact response.
    /// </summary>
    /// <remarks>
    /// Read artifact response information from the response.
    /// </remarks>
    public Action<HttpContext, ArtifactResponse> OnArtifactResponseReceived { get; set; }
  }
}
