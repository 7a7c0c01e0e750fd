/*
 * Sends an attribute query over SOAP and returns the response synchronously. The target can be
 * either a URL or a WebRequest the caller has already prepared. Both overloads hand off to the
 * SOAP binding, let SAMLException pass through, and wrap any other failure in
 * SAMLProfileException.
 */
using System;
using System.Web;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;
using System.Net;
using System.Xml;

namespace ComponentSpace.SAML2.Profiles.AttributeQuery
{
    /// <summary>
    /// Implements the Identity Provider and Service Provider Attribute Query Requester profile.
    /// </summary>
    public static class AttributeQueryRequester
    {
		/// <summary>
		/// Send attribute query request and receive the attribute query response synchronously by SOAP.
		/// </summary>
		/// <param name="destinationURL">Destination endpoint URL.</param>
		/// <param name="attributeQuery">Attribute query document.</param>
		/// <returns>SAML response.</returns>
		public static XmlElement SendAttributeQueryReceiveResponseBySOAP(string destinationURL, XmlElement attributeQuery)
		{
			try
			{
				// The binding creates the web request from the URL, posts the query, and blocks
				// until the response element is returned.
				return SOAPBinding.SendRequestReceiveResponse(destinationURL, attributeQuery);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// The original exception is kept as the inner exception.
				throw new SAMLProfileException("Failed to send/receive attribute query request/response by SOAP", exception);
			}
		}

		/// <summary>
		/// Send attribute query request and receive the attribute query response synchronously by SOAP.
		/// </summary>
		/// <param name="webRequest">Web request.</param>
		/// <param name="attributeQuery">Attribute query document.</param>
		/// <returns>SAML response.</returns>
		public static XmlElement SendAttributeQueryReceiveResponseBySOAP(WebRequest webRequest, XmlElement attributeQuery)
		{
			// This overload lets the caller set WebRequest properties such as credentials, client
			// certificates or timeout before the binding sends the query.
			try
			{
				return SOAPBinding.SendRequestReceiveResponse(webRequest, attributeQuery);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// Uses the same message as the URL overload, so the message does not show which
				// overload failed.
				throw new SAMLProfileException("Failed to send/receive attribute query request/response by SOAP", exception);
			}
		}
    }
}
