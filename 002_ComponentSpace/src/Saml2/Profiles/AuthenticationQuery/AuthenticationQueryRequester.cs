/*
 * Sends an authentication query to an identity provider over SOAP and returns its response
 * synchronously. Non-SAML failures are wrapped in SAMLProfileException.
 */
using System;
using System.Web;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;
using System.Xml;

namespace ComponentSpace.SAML2.Profiles.AuthenticationQuery
{
    /// <summary>
    /// Implements the Identity Provider and Service Provider Authentication Query Requester profile.
    /// </summary>
    public static class AuthenticationQueryRequester
    {
		/// <summary>
		/// Send authentication query request and receive the authentication query response synchronously by SOAP.
		/// </summary>
		/// <param name="destinationURL">Destination endpoint URL.</param>
		/// <param name="authenticationQuery">Authentication query document.</param>
		/// <returns>SAML response.</returns>
		public static XmlElement SendAuthenticationQueryReceiveResponseBySOAP(string destinationURL, XmlElement authenticationQuery)
		{
			try
			{
				// The call blocks until the SOAP response arrives and returns the response element
				// from the envelope.
				return SOAPBinding.SendRequestReceiveResponse(destinationURL, authenticationQuery);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// Network and parsing failures surface with the original kept as the inner
				// exception.
				throw new SAMLProfileException("Failed to send/receive authentication query request/response by SOAP", exception);
			}
		}
    }
}
