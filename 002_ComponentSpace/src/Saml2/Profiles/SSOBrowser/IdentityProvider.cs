using System;
using System.Xml;
#if NETFRAMEWORK
using System.Security.Cryptography;
using System.Web;using ComponentSpace.SAML2.Bindings; using ComponentSpace.SAML2.Exceptions;
#endif

namespace ComponentSpace.SAML2.Profiles.SSOBrowser
{
	/// <summary>
	/// Provides the core SAML SSO and SLO identity provider functionality.
	/// </summary>
	public static class IdentityProvider
	{
#if NETFRAMEWORK
		/// <summary>
		/// Receives an authentication request by HTTP redirect.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="authnRequest">Authentication request received.</param>
		/// <param name="relayState">Relay state received.</param>
		/// <param name="signed">True if the request has a signature.</param>
		/// <param name="key">Key used to verify the signed request.</param>
		public static void ReceiveAuthnRequestByHTTPRedirect(HttpRequestBase httpRequest, out XmlElement authnRequest,
			out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				HTTPRedirectBinding.ReceiveRequest(httpRequest, out authnRequest, out relayState, out signed, key);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive authentication request by HTTP redirect", exception);
			}
		}
		
		/// <summary>
		/// Receives an authentication request by HTTP redirect.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="authnRequest">Authentication request received.</param>
		/// <param name="relayState">Relay state received.</param>
		/// <param name="signed">True if the request has a signature.</param>
		/// <param name="key">Key used to verify the signed request.</param>
		public static void ReceiveAuthnRequestByHTTPRedirect(HttpRequest httpRequest, out XmlElement authnRequest,
			out string relayState, out bool signed, AsymmetricAlgorithm key)
		{
			try
			{
				HTTPRedirectBinding.ReceiveRequest(httpRequest, out authnRequest, out relayState, out signed, key);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive authentication request by HTTP redirect", exception);
			}
		}

		/// <summary>
		/// Receives an authentication request by HTTP post.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="authnRequest">Authentication request received.</param>
		/// <param name="relayState">Relay state received.</param>
		public static void ReceiveAuthnRequestByHTTPPost(HttpRequestBase httpRequest, out XmlElement authnRequest,
			out string relayState)
		{
			try
			{
				HTTPPostBinding.ReceiveRequest(httpRequest, out authnRequest, out relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive authentication request by HTTP post", exception);
			}
		}
				
		/// <summary>
		/// Receives an authentication request by HTTP post.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="authnRequest">Authentication request received.</param>
		/// <param name="relayState">Relay state received.</param>
		public static void ReceiveAuthnRequestByHTTPPost(HttpRequest httpRequest, out XmlElement authnRequest,
			out string relayState)
		{
			try
			{
				HTTPPostBinding.ReceiveRequest(httpRequest, out authnRequest, out relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive authentication request by HTTP post", exception);
			}
		}
				
		/// <summary>
		/// Receives an artifact by HTTP artifact.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="artifactInForm">True indicates that the artifact was received in an HTTP form, otherwise the artifact was received in the query string..</param>
		/// <param name="httpArtifact">Artifact received.</param>
		/// <param name="relayState">Relay state received.</param>
		public static void ReceiveArtifactByHTTPArtifact(HttpRequestBase httpRequest, bool artifactInForm,
			out HTTPArtifact httpArtifact, out string relayState)
		{
			try
			{
				if (artifactInForm)
				{
					HTTPArtifactBinding.ReceiveArtifactInForm(httpRequest, out httpArtifact, out relayState);
				}
				else
				{
					HTTPArtifactBinding.ReceiveArtifactInQueryString(httpRequest, out httpArtifact, out relayState);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive artifact by HTTP artifact", exception);
			}
		}
				
		/// <summary>
		/// Receives an artifact by HTTP artifact.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="artifactInForm">True indicates that the artifact was received in an HTTP form, otherwise the artifact was received in the query string.</param>
		/// <param name="httpArtifact">Artifact received.</param>
		/// <param name="relayState">Relay state received.</param>
		public static void ReceiveArtifactByHTTPArtifact(HttpRequest httpRequest, bool artifactInForm,
			out HTTPArtifact httpArtifact, out string relayState)
		{
			try
			{
				if (artifactInForm)
				{
					HTTPArtifactBinding.ReceiveArtifactInForm(httpRequest, out httpArtifact, out relayState);
				}
				else
				{
					HTTPArtifactBinding.ReceiveArtifactInQueryString(httpRequest, out httpArtifact, out relayState);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive artifact by HTTP artifact", exception);
			}
		}

		/// <summary>
		/// Sends a response by HTTP post.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="spURL">Service provider URL.</param>
		/// <param name="samlResponse">SAML response.</param>
		/// <param name="relayState">Relay state.</param>
		public static void SendSAMLResponseByHTTPPost(HttpResponseBase httpResponse, string spURL,
			XmlElement samlResponse, string relayState)
		{
			try
			{
				HTTPPostBinding.SendResponse(httpResponse, spURL, samlResponse, relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send SAML response by HTTP post", exception);
			}
		}

		/// <summary>
		/// Sends a response by HTTP post.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="spURL">Service provider URL.</param>
		/// <param name="samlResponse">SAML response.</param>
		/// <param name="relayState">Relay state.</param>
		public static void SendSAMLResponseByHTTPPost(HttpResponse httpResponse, string spURL,
			XmlElement samlResponse, string relayState)
		{
			try
			{
				HTTPPostBinding.SendResponse(httpResponse, spURL, samlResponse, relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send SAML response by HTTP post", exception);
			}
		}
		/// <summary>
		/// Sends an artifact by HTTP Artifact.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="spURL">Service provider URL.</param>
		/// <param name="httpArtifact">Artifact to send.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="sendArtifactInForm">True if the artifact is to be sent in an HTTP form, otherwise send as a query string parameter.</param>
		public static void SendArtifactByHTTPArtifact(HttpResponseBase httpResponse, string spURL,
			HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
		{
			try
			{
				if (sendArtifactInForm)
				{
					HTTPArtifactBinding.SendArtifactInForm(httpResponse, spURL, httpArtifact, relayState);
				}
				else
				{
					HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, spURL, httpArtifact, relayState);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send artifact by HTTP artifact", exception);
			}
		}

		/// <summary>
		/// Sends an artifact by HTTP Artifact.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="spURL">Service provider URL.</param>
		/// <param name="httpArtifact">Artifact to send.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="sendArtifactInForm">True if the artifact is to be sent in an HTTP form, otherwise send as a query string parameter.</param>
		public static void SendArtifactByHTTPArtifact(HttpResponse httpResponse, string spURL,
			HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
		{
			try
			{
				if (sendArtifactInForm)
				{
					HTTPArtifactBinding.SendArtifactInForm(httpResponse, spURL, httpArtifact, relayState);
				}
				else
				{
					HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, spURL, httpArtifact, relayState);
				}
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send artifact by HTTP artifact", exception);
			}
		}
#endif
	}
}
