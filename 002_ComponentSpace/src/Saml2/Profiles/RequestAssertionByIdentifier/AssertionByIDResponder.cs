/*
 * Handles the answering side of an assertion-by-identifier lookup: it reads the incoming SOAP
 * request from the HTTP request, then writes the SAML response back on the HTTP response of that
 * same exchange. Receive comes first; the caller builds the response from the returned request and
 * sends it, and no state is kept between the two calls. Each operation has an abstraction overload
 * and a concrete System.Web overload with identical bodies, and non-SAML exceptions are wrapped in
 * a SAMLProfileException.
 */
using System;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.RequestAssertionByIdentifier
{
    /// <summary>
    /// This class represents the responder role of the 'Request Assertion By Identifier' profile of SAML.
    /// </summary>
    static public class AssertionByIDResponder
    {
        /// <summary>
        /// Receives an assertion by identifier request by SOAP.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <returns>Assertion by ID request.</returns>
        public static XmlElement ReceiveAssertionByIDRequestBySOAP(HttpRequestBase httpRequest)
        {
            try
            {
                // Returns the request element the binding read from httpRequest; deciding which
                // assertion it asks for is left to the caller.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.ReceiveRequest(httpRequest);
            }
            catch (SAMLException)
            {
                // SAML errors from the binding keep their type and stack trace.
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure while reading the SOAP request is wrapped, with the original
                // kept as InnerException.
                throw new SAMLProfileException("Failed to receive assertion by identifier request by SOAP",
                    exception);
            }
        }

        /// <summary>
        /// Receives an assertion by identifier request by SOAP.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <returns>Assertion by ID request.</returns>
        public static XmlElement ReceiveAssertionByIDRequestBySOAP(HttpRequest httpRequest)
        {
            try
            {
                return ComponentSpace.SAML2.Bindings.SOAPBinding.ReceiveRequest(httpRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive assertion by identifier request by SOAP",
                    exception);
            }
        }

        /// <summary>
        /// Sends a SAML response by SOAP.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="samlResponse">SAML response.</param>
        public static void SendSAMLResponseBySOAP(HttpResponseBase httpResponse, XmlElement samlResponse)
        {
            try
            {
                // No destination URL is taken, because the response goes back on httpResponse as
                // the reply to the request read earlier; samlResponse is forwarded unchanged.
                ComponentSpace.SAML2.Bindings.SOAPBinding.SendResponse(httpResponse, samlResponse);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Failures while writing the reply are wrapped with this send-side message.
                throw new SAMLProfileException("Failed to send SAML response by SOAP", exception);
            }
        }

        /// <summary>
        /// Sends a SAML response by SOAP.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="samlResponse">SAML response.</param>
        public static void SendSAMLResponseBySOAP(HttpResponse httpResponse, XmlElement samlResponse)
        {
            try
            {
                // Concrete HttpResponse overload; same forwarding and wrapping.
                ComponentSpace.SAML2.Bindings.SOAPBinding.SendResponse(httpResponse, samlResponse);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send SAML response by SOAP", exception);
            }
        }
    }
}
