/*
 * Lets an identity provider receive an attribute query over SOAP and return the SAML response on
 * the same HTTP exchange. Abstract-base and concrete System.Web overloads share identical bodies.
 * SAMLException passes through, and any other exception is wrapped in SAMLProfileException.
 */
using System;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.AttributeQuery
{
    /// <summary>
    /// Implements the Identity Provider Attribute Query Responder profile.
    /// </summary>
    public static class AttributeQueryResponder
    {
		/// <summary>
		/// Receive attribute query request by SOAP.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		/// <returns>Attribute query request.</returns>
		public static XmlElement ReceiveAttributeQueryBySOAP(HttpRequestBase httpRequest)
		{
			// Returns the attribute query element from the SOAP envelope for the caller to answer.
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
				throw new SAMLProfileException("Failed to receive attribute query by SOAP", exception);
			}
		}

		/// <summary>
		/// Receive attribute query request by SOAP.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		/// <returns>Attribute query request.</returns>
		public static XmlElement ReceiveAttributeQueryBySOAP(HttpRequest httpRequest)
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
				throw new SAMLProfileException("Failed to receive attribute query by SOAP", exception);
			}
		}

		/// <summary>
		/// Send SAML response by SOAP.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		/// <param name="samlResponse">SAML response document.</param>
		public static void SendSAMLResponseBySOAP(HttpResponseBase httpResponse, XmlElement samlResponse)
		{
			// No destination URL is taken: the response is written to the current exchange's HTTP
			// response.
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
