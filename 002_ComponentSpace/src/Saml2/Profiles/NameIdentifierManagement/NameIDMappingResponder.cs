/*
 * Lets an identity provider answer name identifier mapping requests over SOAP. It reads the
 * request from the incoming HTTP request and writes the mapping response back on the same
 * exchange. Each operation has an abstract-base overload and a concrete System.Web overload with
 * identical bodies. SAMLException passes through unchanged, and every other exception is wrapped
 * in SAMLProfileException.
 */
using System;
using System.Web;
using System.Xml;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.NameIdentifierManagement
{
    /// <summary>
    /// Implements the Identity Provider Name Identifier Mapping Responder profile.
    /// </summary>
    public static class NameIDMappingResponder
    {
	    #region Overloaded SOAP methods
		#region ReceiveNameIDMappingRequestBySOAP
		/// <summary>
		/// Receive name identifier mapping request by SOAP.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		/// <returns>Name identifier mapping request.</returns>
		public static XmlElement ReceiveNameIDMappingRequestBySOAP(HttpRequestBase httpRequest)
		{
			// SOAP is the only binding offered here, so there is no relay state or signature flag
			// to return.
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
				// The original exception is kept as the inner exception so its details are not
				// lost.
				throw new SAMLProfileException("Failed to receive name identifier mapping request by SOAP", exception);
			}
		}

		/// <summary>
		/// Receive name identifier mapping request by SOAP.
		/// </summary>
		/// <param name="httpRequest">Request.</param>
		/// <returns>Name identifier mapping request.</returns>
		public static XmlElement ReceiveNameIDMappingRequestBySOAP(HttpRequest httpRequest)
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
				throw new SAMLProfileException("Failed to receive name identifier mapping request by SOAP", exception);
			}
		}
		#endregion

		/// <summary>
		/// Send name identifier mapping response by SOAP.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		/// <param name="nameIDMappingResponse">Name identifier mapping response document.</param>
		public static void SendNameIDMappingResponseBySOAP(HttpResponseBase httpResponse, XmlElement nameIDMappingResponse)
		{
			// Call this after the request has been received from the same HTTP exchange, since the
			// reply goes back on that exchange's response and no destination URL is given.
			try
			{
                SOAPBinding.SendResponse(httpResponse, nameIDMappingResponse);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				// Non-SAML failures are wrapped with the original kept as the inner exception.
				throw new SAMLProfileException("Failed to send name identifier mapping response by SOAP", exception);
			}
		}

		/// <summary>
		/// Send name identifier mapping response by SOAP.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		/// <param name="nameIDMappingResponse">Name identifier mapping response document.</param>
		public static void SendNameIDMappingResponseBySOAP(HttpResponse httpResponse, XmlElement nameIDMappingResponse)
		{
			// Same as the HttpResponseBase overload, for a concrete HttpResponse.
			try
			{
				SOAPBinding.SendResponse(httpResponse, nameIDMappingResponse);
			}
	        catch (SAMLException)
	        {
		        // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
		        throw;
	        }
			catch (Exception exception)
			{
				throw new SAMLProfileException("Failed to send name identifier mapping response by SOAP", exception);
			}
		}

        #endregion
    }
}
