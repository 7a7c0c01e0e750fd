using ComponentSpace.Saml2.Protocols;
using Microsoft.AspNetCore.Http;
using System;
using System.Xml;

namespace ComponentSpace.Saml2.Events
{
	/// <summary>
	/// Interface for common SAML Identity Provider (IdP) and Service Provider (SP) events.
	/// </summary>
	public interface ISamlProviderEvents
	{
		/// <summary>
		/// Gets or sets the OnResolveUrl event.
		/// </summary>
		/// <remarks>
		/// This event is called when resolving the location URL of a SAML endpoint. This is useful when the
		/// application is behind a load balancer or proxy and the request URL doesn't reflect the external URL.
		/// </remarks>
		Func<HttpContext, SamlEndpointType, string, string> OnResolveUrl { get; set; }

		/// <summary>
		/// Gets or sets the OnSendMessage event.
		/// </summary>
		/// <remarks>
		/// This event is called before a message is sent to a partner.
		/// </remarks>
		Func<HttpContext, XmlElement, XmlElement> OnSendMessage { get; set; }

		/// <summary>
		/// Gets or sets the OnReceiveMessage event.
		/// </summary>
		/// <remarks>
		/// This event is called after a message has been received from a partner.
		/// </remarks>
		Func<HttpContext, XmlElement, XmlElement> OnReceiveMessage { get; set; }

		/// <summary>
		/// Gets or sets the OnLogoutRequestCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the logout request has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, LogoutRequest, LogoutRequest> OnLogoutRequestCreated { get; set; }

		/// <summary>
		/// Gets or sets the OnLogoutResponseCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the logout response has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, LogoutResponse, LogoutResponse> OnLogoutResponseCreated { get; set; }

		/// <summary>
		/// Gets or sets the OnLogoutRequestReceived event.
		/// </summary>
		Action<HttpContext, LogoutRequest, string> OnLogoutRequestReceived { get; set; }

		/// <summary>
		/// Gets or sets the OnLogoutResponseReceived event.
		/// </summary>
		Action<HttpContext, LogoutResponse, string> OnLogoutResponseReceived { get; set; }

		/// <summary>
		/// Gets or sets the OnArtifactResolveCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the artifact resolve has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, ArtifactResolve, ArtifactResolve> OnArtifactResolveCreated { get; set; }

		/// <summary>
		/// Gets or sets the OnArtifactResponseCreated event.
		/// </summary>
		/// <remarks>
		/// This event is called after the artifact response has been created but before it's signed.
		/// </remarks>
		Func<HttpContext, ArtifactResponse, ArtifactResponse> OnArtifactResponseCreated { get; set; }

		/// <summary>
		/// Gets or sets the OnArtifactResolveReceived event.
		/// </summary>
		Action<HttpContext, ArtifactResolve> OnArtifactResolveReceived { get; set; }
		
		/// <summary>
		/// Gets or sets the OnArtifactResponseReceived event.
		/// </summary>
		Action<HttpContext, ArtifactResponse> OnArtifactResponseReceived { get; set; }
	}
}
