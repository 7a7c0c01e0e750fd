/*
 * Lets a requester send a manage name identifier request by redirect, form post, artifact or SOAP,
 * and read the manage name identifier response that comes back by redirect. Every method keeps no
 * state and forwards its arguments unchanged to one binding call, with overloads for both
 * System.Web's concrete request and response types and their abstraction types. A send by
 * redirect, post or artifact ends with the peer's reply arriving as a new HTTP request, which
 * ReceiveManageNameIDResponseByHTTPRedirect reads; the SOAP method gets its response as its return
 * value instead. All methods let a SAMLException through and wrap any other exception in a
 * SAMLProfileException.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.NameIdentifierManagement
{
    /// <summary>
    /// This class represents the requester role of the name identifier management service in the 'Name Identifier Management'
    /// profile of SAML.
    /// </summary>
    static public class ManageNameIDRequester
    {
        /// <summary>
        /// Sends a manage name identifier request by HTTP-Redirect.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key.</param>
        public static void SendManageNameIDRequestByHTTPRedirect(HttpResponseBase httpResponse, string destinationURL, XmlElement manageNameIDRequest,
            string relayState, AsymmetricAlgorithm key)
        {
            // The try covers only the binding call, so any caught exception comes from the
            // redirect binding.
            try
            {
                // Unlike the logout redirect senders, no signature algorithm is passed; key is
                // forwarded alone to the binding's five-argument SendRequest.
                HTTPRedirectBinding.SendRequest(httpResponse, destinationURL, manageNameIDRequest, relayState, key);
            }
            catch (SAMLException)
            {
                // A SAMLException keeps its type and stack trace.
                throw;
            }
            catch (Exception exception)
            {
                // Other failures are wrapped with a message naming the manage name identifier
                // request, with the original as InnerException.
                throw new SAMLProfileException("Failed to send manage name identifier request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Sends a manage name identifier request by HTTP-Redirect.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key.</param>
        public static void SendManageNameIDRequestByHTTPRedirect(HttpResponse httpResponse, string destinationURL, XmlElement manageNameIDRequest,
            string relayState, AsymmetricAlgorithm key)
        {
            // Concrete HttpResponse overload; keep its body identical to the HttpResponseBase
            // version.
            try
            {
                // Resolves to the binding overload for HttpResponse, also without a signature
                // algorithm.
                HTTPRedirectBinding.SendRequest(httpResponse, destinationURL, manageNameIDRequest, relayState, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send manage name identifier request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Sends a manage name identifier request by HTTP-Post.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendManageNameIDRequestByHTTPPost(HttpResponseBase httpResponse, string destinationURL,
            XmlElement manageNameIDRequest, string relayState)
        {
            try
            {
                // No key is taken, so the element is posted in the form the caller built.
                HTTPPostBinding.SendRequest(httpResponse, destinationURL, manageNameIDRequest, relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures in the post binding are wrapped with this request-specific
                // message.
                throw new SAMLProfileException("Failed to send manage name identifier request by HTTP post", exception);
            }
        }

        /// <summary>
        /// Sends a manage name identifier request by HTTP-Post.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendManageNameIDRequestByHTTPPost(HttpResponse httpResponse, string destinationURL,
            XmlElement manageNameIDRequest, string relayState)
        {
            try
            {
                // Concrete HttpResponse overload of the post sender.
                HTTPPostBinding.SendRequest(httpResponse, destinationURL, manageNameIDRequest, relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send manage name identifier request by HTTP post", exception);
            }
        }

        #region HTTP Artifact
        /// <summary>
        /// Sends an artifact by HTTP-Artifact.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="sendArtifactInForm">Specifies that the artifact should be sent in an HTML form, instead of a query string.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendArtifactByHTTPArtifact(HttpResponseBase httpResponse, string destinationURL,
            HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
        {
            try
            {
                // sendArtifactInForm picks exactly one delivery path: an HTML form when true, the
                // query string when false.
                if (sendArtifactInForm)
                {
                    HTTPArtifactBinding.SendArtifactInForm(httpResponse, destinationURL, httpArtifact, relayState);
                }
                else
                {
                    HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, destinationURL, httpArtifact, relayState);
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // The message matches the logout service's artifact sender, so it does not show
                // which profile sent the artifact; the stack trace does.
                throw new SAMLProfileException("Failed to send artifact by HTTP artifact", exception);
            }
        }

        /// <summary>
        /// Sends an artifact by HTTP-Artifact.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="sendArtifactInForm">Specifies that the artifact should be sent in an HTML form, instead of a query string.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendArtifactByHTTPArtifact(HttpResponse httpResponse, string destinationURL,
            HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
        {
            try
            {
                // Same branch for the concrete HttpResponse overload.
                if (sendArtifactInForm)
                {
                    HTTPArtifactBinding.SendArtifactInForm(httpResponse, destinationURL, httpArtifact, relayState);
                }
                else
                {
                    HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, destinationURL, httpArtifact, relayState);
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
        #endregion
        /// <summary>
        /// Sends a manage name identifier request and receives a manage name identifier response by SOAP.
        /// </summary>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="manageNameIDRequest">Manage name identifier request.</param>
        /// <returns>Manage name identifier response.</returns>
        public static XmlElement SendManageNameIDRequestReceiveResponseBySOAP(string destinationURL, XmlElement manageNameIDRequest)
        {
            try
            {
                // Round trip over SOAP: the call returns the peer's manage name identifier
                // response element once the binding has it, and the calling thread waits until
                // then.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.SendRequestReceiveResponse(destinationURL, manageNameIDRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Send and receive share one message, so only the InnerException shows which half
                // failed.
                throw new SAMLProfileException("Failed to send/receive manage name identifier request/response by SOAP", exception);
            }
        }

        /// <summary>
        /// Receives a manage name identifier response by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="manageNameIDResponse">Manage name identifier response.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Verifies if the manage name identifier response is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveManageNameIDResponseByHTTPRedirect(HttpRequestBase httpRequest, out XmlElement manageNameIDResponse,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // Reads the reply sent back to this requester by redirect; the binding fills
            // manageNameIDResponse, relayState and signed.
            try
            {
                // signed is only reported back; nothing in this method rejects an unsigned
                // message, so the caller checks it. key is forwarded unchanged.
                HTTPRedirectBinding.ReceiveResponse(httpRequest, out manageNameIDResponse, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                // SAML errors from the binding are passed through untouched.
                throw;
            }
            catch (Exception exception)
            {
                // Other failures are wrapped with the response-specific message, with the original
                // kept as InnerException.
                throw new SAMLProfileException("Failed to receive manage name identifier response by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives a manage name identifier response by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="manageNameIDResponse">Manage name identifier response.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Verifies if the manage name identifier response is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveManageNameIDResponseByHTTPRedirect(HttpRequest httpRequest, out XmlElement manageNameIDResponse,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            try
            {
                // Concrete HttpRequest overload; same out values and wrapping as the
                // HttpRequestBase version.
                HTTPRedirectBinding.ReceiveResponse(httpRequest, out manageNameIDResponse, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive manage name identifier response by HTTP redirect", exception);
            }
        }
    }
}
