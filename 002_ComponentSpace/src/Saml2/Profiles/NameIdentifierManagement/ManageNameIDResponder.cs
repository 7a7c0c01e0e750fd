/*
 * Receives name identifier management requests over HTTP redirect, HTTP POST or SOAP, receives
 * artifacts, and sends the matching responses by redirect or SOAP. Each method hands its work to a
 * single binding call. Every operation comes in two overloads with identical bodies: one takes the
 * System.Web abstract base type (HttpRequestBase or HttpResponseBase), the other the concrete
 * HttpRequest or HttpResponse. Errors follow one rule: a SAMLException passes through untouched,
 * and any other exception is wrapped in a SAMLProfileException whose message names the operation
 * and binding. The class is static and holds no state, so no call depends on another having run
 * first.
 */
using System;
using System.Web;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;
using System.Security.Cryptography;
using System.Xml;

namespace ComponentSpace.SAML2.Profiles.NameIdentifierManagement
{
    /// <summary>
    /// Implements the Identity Provider and Service Provider Name Identifier Management Responder profile.
    /// </summary>
    public static class ManageNameIDResponder
    {
        #region Overloaded HTTP Redirect methods

        /// <summary>
        /// Receive manage name identifier request by HTTP redirect.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request document.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Indicates if the request is signed.</param>
        /// <param name="key">Optional key for signature verification.</param>
        public static void ReceiveManageNameIDRequestByHTTPRedirect(HttpRequestBase httpRequest, out XmlElement manageNameIDRequest,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // The try covers only the binding call, so any failure while decoding or checking the
            // redirect reaches the caller either as the library's own SAMLException or as the
            // wrapping SAMLProfileException.
            try
            {
                // The binding assigns all three out values directly. relayState is handed back so
                // the caller can pass it to SendManageNameIDResponseByHTTPRedirect when replying.
                HTTPRedirectBinding.ReceiveRequest(httpRequest, out manageNameIDRequest, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
            	// Any non-SAML failure is wrapped with the original kept as the inner exception,
            	// so its type and stack trace stay available for diagnosis.
            	throw new SAMLProfileException("Failed to receive manage name identifier request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receive manage name identifier request by HTTP redirect.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request document.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Indicates if the request is signed.</param>
        /// <param name="key">Optional key for signature verification.</param>
        public static void ReceiveManageNameIDRequestByHTTPRedirect(HttpRequest httpRequest, out XmlElement manageNameIDRequest,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // Serves code that holds the concrete HttpRequest, such as
            // HttpContext.Current.Request, so it need not wrap the request in an
            // HttpRequestWrapper first.
            try
            {
                // Same binding call as the HttpRequestBase overload, with the same key and out
                // values.
                HTTPRedirectBinding.ReceiveRequest(httpRequest, out manageNameIDRequest, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                // Uses the same message as the abstract-base overload, so the logs do not show
                // which request type was used.
                throw new SAMLProfileException("Failed to receive manage name identifier request by HTTP redirect", exception);
            }
        }

        #endregion

        #region Overloaded HTTP Post methods

        /// <summary>
        /// Receive manage name identifier request by HTTP post.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request document.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveManageNameIDRequestByHTTPPost(HttpRequestBase httpRequest, out XmlElement manageNameIDRequest,
            out string relayState)
        {
            // Unlike the redirect overloads, this one takes no verification key and reports no
            // signed flag; only the request element and relay state come back.
            try
            {
                // The binding extracts the request and relay state from the posted message and
                // assigns both out values.
                HTTPPostBinding.ReceiveRequest(httpRequest, out manageNameIDRequest, out relayState);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
            	// The message names HTTP post rather than redirect, which lets logs tell the two
            	// receive paths apart even though both wrap the same way.
            	throw new SAMLProfileException("Failed to receive manage name identifier request by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receive manage name identifier request by HTTP post.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request document.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveManageNameIDRequestByHTTPPost(HttpRequest httpRequest, out XmlElement manageNameIDRequest,
            out string relayState)
        {
            // Same as the HttpRequestBase overload, for callers holding the concrete request.
            try
            {
                HTTPPostBinding.ReceiveRequest(httpRequest, out manageNameIDRequest, out relayState);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures are wrapped with the original kept as the inner exception.
                throw new SAMLProfileException("Failed to receive manage name identifier request by HTTP post", exception);
            }
        }

        #endregion

        #region Overloaded HTTP Artifact methods

        /// <summary>
        /// Receive an artifact by HTTP artifact.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <param name="artifactInForm">Indicates that the artifact is returned in a form post, else the artifact is returned as a query string parameter.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="relayState">Relay state associated with the request.</param>
        public static void ReceiveArtifactByHTTPArtifact(HttpRequestBase httpRequest, bool artifactInForm, out HTTPArtifact httpArtifact, out string relayState)
        {
            // Only the artifact and relay state are obtained here. Resolving the artifact into a
            // message is a separate step, done through ArtifactResolver by SOAP.
            try
            {
                // The flag must match how the sender delivered the artifact: true reads it from
                // the posted form, false from the query string.
                if (artifactInForm)
                {
                    // Form delivery: the binding reads the artifact and relay state from the
                    // posted fields.
                    HTTPArtifactBinding.ReceiveArtifactInForm(httpRequest, out httpArtifact, out relayState);
                }
                else
                {
                    // Query-string delivery: the binding reads the same two values from the URL
                    // parameters.
                    HTTPArtifactBinding.ReceiveArtifactInQueryString(httpRequest, out httpArtifact, out relayState);
                }
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
            	// Both branches share one wrap message, so the message alone does not show whether
            	// the form or the query string was being read.
            	throw new SAMLProfileException("Failed to receive artifact by HTTP artifact", exception);
            }
        }

        /// <summary>
        /// Receive an artifact by HTTP artifact.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <param name="artifactInForm">Indicates that the artifact is returned in a form post, else the artifact is returned as a query string parameter.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="relayState">Relay state associated with the request.</param>
        public static void ReceiveArtifactByHTTPArtifact(HttpRequest httpRequest, bool artifactInForm, out HTTPArtifact httpArtifact, out string relayState)
        {
            // Same body and flag handling as the HttpRequestBase overload.
            try
            {
                // true selects the form, false the query string.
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
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures from either branch are wrapped the same way.
                throw new SAMLProfileException("Failed to receive artifact by HTTP artifact", exception);
            }
        }
        #endregion

        #region ReceiveManageNameIDRequestBySOAP
        /// <summary>
        /// Receive manage name identifier request by SOAP.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <returns>Manage name identifier request.</returns>
        public static XmlElement ReceiveManageNameIDRequestBySOAP(HttpRequestBase httpRequest)
        {
            // The SOAP variant returns the request element instead of filling out parameters,
            // because this path has no relay state or signed flag to return.
            try
            {
            	// The binding reads the SOAP envelope from the request body and returns the
            	// request element it carries.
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
                throw new SAMLProfileException("Failed to receive manage name identifier request by SOAP", exception);
            }
        }

        /// <summary>
        /// Receive manage name identifier request by SOAP.
        /// </summary>
        /// <param name="httpRequest">Request.</param>
        /// <returns>Manage name identifier request.</returns>
        public static XmlElement ReceiveManageNameIDRequestBySOAP(HttpRequest httpRequest)
        {
            // Same as the HttpRequestBase overload, for a concrete HttpRequest.
            try
            {
                // Returns the request element carried inside the SOAP envelope.
                return SOAPBinding.ReceiveRequest(httpRequest);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures are wrapped with the operation named in the message.
                throw new SAMLProfileException("Failed to receive manage name identifier request by SOAP", exception);
            }
        }
        #endregion

        #region Overloaded HTTP Redirect methods

        /// <summary>
        /// Send manage name identifier response by HTTP redirect.
        /// </summary>
        /// <param name="httpResponse">Response.</param>
        /// <param name="destinationURL">Destination endpoint URL.</param>
        /// <param name="manageNameIDResponse">Manage name identifier response document.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key for signing the response.</param>
        public static void SendManageNameIDResponseByHTTPRedirect(HttpResponseBase httpResponse, string destinationURL,
            XmlElement manageNameIDResponse, string relayState, AsymmetricAlgorithm key)
        {
            // Replies to a request received by redirect. The key is passed through to the binding
            // so it can sign the response.
            try
            {
                // The binding builds the redirect to destinationURL with the encoded response and
                // relay state. Pass the relay state that was received with the request so the peer
                // can match the reply.
                HTTPRedirectBinding.SendResponse(httpResponse, destinationURL, manageNameIDResponse, relayState, key);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures are wrapped with the original kept as the inner exception.
                throw new SAMLProfileException("Failed to send manage name identifier response by HTTP redirect", exception);
            }
        }

    	/// <summary>
		/// Send manage name identifier response by HTTP redirect.
		/// </summary>
		/// <param name="httpResponse">Response.</param>
		/// <param name="destinationURL">Destination endpoint URL.</param>
		/// <param name="manageNameIDResponse">Manage name identifier response document.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="key">Optional key for signing the response.</param>
		public static void SendManageNameIDResponseByHTTPRedirect(HttpResponse httpResponse, string destinationURL,
			XmlElement manageNameIDResponse, string relayState, AsymmetricAlgorithm key)
		{
			// Same as the HttpResponseBase overload, for a concrete HttpResponse.
			try
			{
				// Same destination, relay state and key handling as the other redirect overload.
				HTTPRedirectBinding.SendResponse(httpResponse, destinationURL, manageNameIDResponse, relayState, key);
			}
			catch (SAMLException)
			{
				// Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
				throw;
			}
			catch (Exception exception)
			{
				// Uses the same wrap message as the abstract-base overload.
				throw new SAMLProfileException("Failed to send manage name identifier response by HTTP redirect", exception);
			}
		}
        #endregion

        #region Overloaded SOAP methods
        
        /// <summary>
        /// Send manage name identifier response by SOAP.
        /// </summary>
        /// <param name="httpResponse">Response.</param>
        /// <param name="manageNameIDResponse">Manage name identifier response document.</param>
        public static void SendManageNameIDResponseBySOAP(HttpResponseBase httpResponse, XmlElement manageNameIDResponse)
        {
        	// Takes no destination URL: the SOAP reply is written to the response of the same HTTP
        	// exchange that carried the SOAP request.
        	try
        	{
                // The binding wraps the response element in a SOAP envelope and writes it to
                // httpResponse.
                SOAPBinding.SendResponse(httpResponse, manageNameIDResponse);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
            	// Non-SAML failures are wrapped with the original kept as the inner exception.
            	throw new SAMLProfileException("Failed to send manage name identifier response by SOAP", exception);
            }
        }

        /// <summary>
        /// Send manage name identifier response by SOAP.
        /// </summary>
        /// <param name="httpResponse">Response.</param>
        /// <param name="manageNameIDResponse">Manage name identifier response document.</param>
        public static void SendManageNameIDResponseBySOAP(HttpResponse httpResponse, XmlElement manageNameIDResponse)
        {
            // Same as the HttpResponseBase overload, for a concrete HttpResponse.
            try
            {
                SOAPBinding.SendResponse(httpResponse, manageNameIDResponse);
            }
            catch (SAMLException)
            {
                // Deliberately catch and rethrow so that it is not rewrapped by the more general catch handler.
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures are wrapped in the same way.
                throw new SAMLProfileException("Failed to send manage name identifier response by SOAP", exception);
            }
        }

        #endregion
    }
}
