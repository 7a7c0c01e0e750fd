using System;
using System.Xml;
#if NETFRAMEWORK
using System.Security.Cryptography;
using System.Web;using ComponentSpace.SAML2.Bindings; using ComponentSpace.SAML2.Exceptions;
#endif

namespace ComponentSpace.SAML2.Profiles.SSOBrowser
{
	/// <summary>
	/// Provides the core SAML SSO and SLO service provider functionality.
	/// </summary>
	public static class ServiceProvider
	{
#if NETFRAMEWORK
		/// <summary>
		/// Sends an SAML authentication request by HTTP redirect. 
		/// User-agent is redirected with the authentication request URL.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="authnRequest">Authentication request.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="key">Key used for signing the raw authentication request.</param>
		/// <param name="signatureAlgorithm">Signature algorithm URI.</param>
		public static void SendAuthnRequestByHTTPRedirect(HttpResponseBase httpResponse,
			string idpURL, XmlElement authnRequest, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				HTTPRedirectBinding.SendRequest(httpResponse, idpURL, authnRequest, relayState, key, signatureAlgorithm);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send authentication request by HTTP redirect", exception);
			}
		}

		/// <summary>
		/// Sends an SAML authentication request by HTTP redirect. 
		/// User-agent is redirected with the authentication request URL.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="authnRequest">Authentication request.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="key">Key used for signing the raw authentication request.</param>
		/// <param name="signatureAlgorithm">Signature algorithm URI.</param>
		public static void SendAuthnRequestByHTTPRedirect(HttpResponse httpResponse,
			string idpURL, XmlElement authnRequest, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
		{
			try
			{
				HTTPRedirectBinding.SendRequest(httpResponse, idpURL, authnRequest, relayState, key, signatureAlgorithm);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send authentication request by HTTP redirect", exception);
			}
		}


		/// <summary>
		/// Sends an SAML authentication request by HTTP redirect. 
		/// User-agent is redirected with the authentication request URL.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="authnRequest">Authentication request.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="key">Key used for signing the raw authentication request.</param>
		public static void SendAuthnRequestByHTTPRedirect(HttpResponseBase httpResponse,
			string idpURL, XmlElement authnRequest, string relayState, AsymmetricAlgorithm key)
		{
			SendAuthnRequestByHTTPRedirect(httpResponse, idpURL, authnRequest, relayState, key, null);
		}

		/// <summary>
		/// Sends an SAML authentication request by HTTP redirect. 
		/// User-agent is redirected with the authentication request URL.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="authnRequest">Authentication request.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="key">Key used for signing the raw authentication request.</param>
		public static void SendAuthnRequestByHTTPRedirect(HttpResponse httpResponse,
			string idpURL, XmlElement authnRequest, string relayState, AsymmetricAlgorithm key)
		{
			SendAuthnRequestByHTTPRedirect(httpResponse, idpURL, authnRequest, relayState, key, null);
		}

		/// <summary>
		/// Sends an SAML authentication request by HTTP post. 
		/// HTTP post response is sent to trigger a post.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="authnRequest">Authentication request.</param>
		/// <param name="relayState">Relay state.</param>
		public static void SendAuthnRequestByHTTPPost(HttpResponseBase httpResponse,
			string idpURL, XmlElement authnRequest, string relayState)
		{
			try
			{
				HTTPPostBinding.SendRequest(httpResponse, idpURL, authnRequest, relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send authentication request by HTTP post", exception);
			}
		}

		/// <summary>
		/// Sends an SAML authentication request by HTTP post. 
		/// HTTP post response is sent to trigger a post.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="authnRequest">Authentication request.</param>
		/// <param name="relayState">Relay state.</param>
		public static void SendAuthnRequestByHTTPPost(HttpResponse httpResponse,
			string idpURL, XmlElement authnRequest, string relayState)
		{
			try
			{
				HTTPPostBinding.SendRequest(httpResponse, idpURL, authnRequest, relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send authentication request by HTTP post", exception);
			}
		}
		
		/// <summary>
		/// Sends an artifact by HTTP Artifact.
		/// Can be used in SSO and SLO.
		/// </summary>
		/// <param name="httpResponse">HTTP response.</param>
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="httpArtifact">Artifact to send.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="sendArtifactInForm">True if the artifact is to be sent in an HTTP form, otherwise send as a query string parameter.</param>
		public static void SendArtifactByHTTPArtifact(HttpResponseBase httpResponse, string idpURL,
			HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
		{
			try
			{
				if (sendArtifactInForm)
				{
					HTTPArtifactBinding.SendArtifactInForm(httpResponse, idpURL, httpArtifact, relayState);
				}
				else
				{
					HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, idpURL, httpArtifact, relayState);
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
		/// <param name="idpURL">Identity provider URL.</param>
		/// <param name="httpArtifact">Artifact to send.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="sendArtifactInForm">True if the artifact is to be sent in an HTTP form, otherwise send as a query string parameter.</param>
		public static void SendArtifactByHTTPArtifact(HttpResponse httpResponse, string idpURL,
			HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
		{
			try
			{
				if (sendArtifactInForm)
				{
					HTTPArtifactBinding.SendArtifactInForm(httpResponse, idpURL, httpArtifact, relayState);
				}
				else
				{
					HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, idpURL, httpArtifact, relayState);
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
		/// Receives an SAML response by HTTP post. 
		/// Can be used for SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="samlResponse">SAML response received.</param>
		/// <param name="relayState">Relay state received.</param>
		public static void ReceiveSAMLResponseByHTTPPost(HttpRequestBase httpRequest,
			out XmlElement samlResponse, out string relayState)
		{
			try
			{
				HTTPPostBinding.ReceiveResponse(httpRequest, out samlResponse, out relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive SAML response by HTTP post", exception);
			}
		}
		
		/// <summary>
		/// Receives an SAML response by HTTP post. 
		/// Can be used for SSO and SLO.
		/// </summary>
		/// <param name="httpRequest">HTTP request.</param>
		/// <param name="samlResponse">SAML response received.</param>
		/// <param name="relayState">Relay state received.</param>
		public static void ReceiveSAMLResponseByHTTPPost(HttpRequest httpRequest,
			out XmlElement samlResponse, out string relayState)
		{
			try
			{
				HTTPPostBinding.ReceiveResponse(httpRequest, out samlResponse, out relayState);
			}
			catch (SAMLException)
			{
				throw;
			}
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive SAML response by HTTP post", exception);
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
		/// <param name="artifactInForm">True indicates that the artifact was received in an HTTP form, otherwise the artifact was received in the query string..</param>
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
#endif
	}
}
