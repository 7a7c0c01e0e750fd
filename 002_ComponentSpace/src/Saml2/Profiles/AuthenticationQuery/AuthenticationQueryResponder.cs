/*
 * Lets an identity provider receive an authentication query over SOAP and send back the SAML
 * response on the same HTTP exchange. Each operation has identical abstract-base and concrete
 * System.Web overloads. SAMLException passes through, and any other exception is wrapped in
 * SAMLProfileException.
 */
using System;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.AuthenticationQuery
{
    /// <summary>
    /// Implements the Identity Provider Authentication Query Responder profile.
    /// </summary>
    public static class AuthenticationQueryResponder
    {
		/// <summary>
		/// Receive authentication query request by SOAP.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		/// <returns>Authentication query request.</returns>
		public static XmlElement ReceiveAuthenticationQueryBySOAP(HttpRequestBase httpRequest)
		{
			// Returns the query element from the SOAP envelope for the caller to evaluate and
			// answer.
			try
			{
				return SOAPBinding.ReceiveRequest(httpRequest);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// The original exception is kept as the inner exception.
				throw new SAMLProfileException("Failed to receive authentication query by SOAP", exception);
			}
		}

		/// <summary>
		/// Receive authentication query request by SOAP.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		/// <returns>Authentication query request.</returns>
		public static XmlElement ReceiveAuthenticationQueryBySOAP(HttpRequest httpRequest)
		{
			// Same as the HttpRequestBase overload, for a concrete HttpRequest.
			try
			{
				return SOAPBinding.ReceiveRequest(httpRequest);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to receive authentication query by SOAP", exception);
			}
		}

		/// <summary>
		/// Send SAML response by SOAP.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		/// <param name="samlResponse">SAML response document.</param>
		public static void SendSAMLResponseBySOAP(HttpResponseBase httpResponse, XmlElement samlResponse)
		{
			// The reply goes on the response of the exchange that carried the query, so no
			// destination URL is needed.
			try
			{
				SOAPBinding.SendResponse(httpResponse, samlResponse);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// Non-SAML failures are wrapped with the operation named in the message.
				throw new SAMLProfileException("Failed to send SAML response by SOAP", exception);
			}
		}

		/// <summary>
		/// Send SAML response by SOAP.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		/// <param name="samlResponse">SAML response document.</param>
		public static void SendSAMLResponseBySOAP(HttpResponse httpResponse, XmlElement samlResponse)
		{
			// Same as the HttpResponseBase overload, for a concrete HttpResponse.
			try
			{
				SOAPBinding.SendResponse(httpResponse, samlResponse);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send SAML response by SOAP", exception);
			}
		}
	}
}
