/*
 * Wraps the redirect, form-post, artifact and SOAP bindings for single logout, so a web endpoint
 * can send or receive logout requests, logout responses, either kind of logout message, and
 * artifacts. Every method keeps no state: it forwards its arguments unchanged to exactly one
 * binding call and hands back that call's out values or return value. Each web operation comes in
 * two overloads with identical bodies, one for System.Web's concrete HttpRequest or HttpResponse
 * and one for the HttpRequestBase or HttpResponseBase abstraction. Failures follow one rule
 * throughout: a SAMLException from a binding passes through untouched, and any other exception is
 * wrapped in a SAMLProfileException whose message names the operation and transport.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Profiles.SingleLogout
{
    /// <summary>
    /// This class represents a SAML service that supports the Single Logout Profile.
    /// </summary>
    static public class SingleLogoutService
    {
        /// <summary>
        /// Sends a logout request by HTTP-Redirect.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key.</param>
        public static void SendLogoutRequestByHTTPRedirect(HttpResponseBase httpResponse, string destinationURL, XmlElement logoutRequest,
            string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            // The try encloses only the binding call, so every exception caught below was raised
            // while the redirect binding handled the message, relay state, key or algorithm.
            try
            {
                // All six arguments go to the binding as given; this method checks none of them,
                // so a null key or an unsupported signatureAlgorithm is handled, or rejected, only
                // inside the binding.
                HTTPRedirectBinding.SendRequest(httpResponse, destinationURL, logoutRequest, relayState, key, signatureAlgorithm);
            }
            catch (SAMLException)
            {
                // A bare throw rethrows the same SAMLException object with its original stack
                // trace, so a SAML error from the binding is never wrapped a second time.
                throw;
            }
            catch (Exception exception)
            {
                // Everything else becomes a SAMLProfileException with the original as
                // InnerException: an ArgumentException from the binding, for example, reaches the
                // caller as "Failed to send logout request by HTTP redirect" with that
                // ArgumentException inside. C# rejects a general catch placed before a more
                // specific one, so this catch has to follow the SAMLException catch.
                throw new SAMLProfileException("Failed to send logout request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Sends a logout request by HTTP-Redirect.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key.</param>
        public static void SendLogoutRequestByHTTPRedirect(HttpResponse httpResponse, string destinationURL, XmlElement logoutRequest,
            string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            // Same contract as the HttpResponseBase overload, for code that holds System.Web's
            // concrete HttpResponse; the two bodies are kept identical, so a change to one belongs
            // in both.
            try
            {
                // HttpResponse does not derive from HttpResponseBase, so this call resolves to the
                // binding's overload for the concrete type by the argument's static type.
                HTTPRedirectBinding.SendRequest(httpResponse, destinationURL, logoutRequest, relayState, key, signatureAlgorithm);
            }
            catch (SAMLException)
            {
                // SAML errors are passed through exactly as in the HttpResponseBase overload.
                throw;
            }
            catch (Exception exception)
            {
                // The message matches the other overload word for word, so only the stack trace
                // shows which of the two overloads failed.
                throw new SAMLProfileException("Failed to send logout request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Sends a logout request by HTTP-Post.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendLogoutRequestByHTTPPost(HttpResponseBase httpResponse, string destinationURL,
            XmlElement logoutRequest, string relayState)
        {
            // Unlike the redirect sender, no key and no signature algorithm are handed on, so
            // nothing in this call signs the element; it is posted in the form the caller built.
            try
            {
                // The binding writes its output to httpResponse; destinationURL and relayState are
                // forwarded without change.
                HTTPPostBinding.SendRequest(httpResponse, destinationURL, logoutRequest, relayState);
            }
            catch (SAMLException)
            {
                // A SAMLException from the post binding reaches the caller unchanged.
                throw;
            }
            catch (Exception exception)
            {
                // Other failures, for example from writing to the response, are wrapped with the
                // post-specific message so the log tells redirect and post failures apart.
                throw new SAMLProfileException("Failed to send logout request by HTTP post", exception);
            }
        }

        /// <summary>
        /// Sends an logout request by HTTP-Post.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendLogoutRequestByHTTPPost(HttpResponse httpResponse, string destinationURL,
            XmlElement logoutRequest, string relayState)
        {
            // Concrete HttpResponse twin of the post sender above, with the same wrapping rule.
            try
            {
                // The binding overload is chosen by the static type HttpResponse.
                HTTPPostBinding.SendRequest(httpResponse, destinationURL, logoutRequest, relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Same message as the HttpResponseBase overload.
                throw new SAMLProfileException("Failed to send logout request by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receives an logout request by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Verifies if the logout request is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveLogoutRequestByHTTPRedirect(HttpRequestBase httpRequest, out XmlElement logoutRequest,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // The binding fills all three out values; if it throws, no value reaches the caller
            // and the exception is the only result.
            try
            {
                // signed is only reported back: nothing here rejects an unsigned request, so a
                // caller that needs signatures must test signed itself. key is forwarded
                // unchanged; how it bears on signed is left to the binding.
                HTTPRedirectBinding.ReceiveRequest(httpRequest, out logoutRequest, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                // SAML errors from the redirect binding are passed through untouched.
                throw;
            }
            catch (Exception exception)
            {
                // Any non-SAML failure while reading or decoding the query is wrapped, with the
                // original kept as InnerException.
                throw new SAMLProfileException("Failed to receive logout request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives an logout request by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Verifies if the logout request is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveLogoutRequestByHTTPRedirect(HttpRequest httpRequest, out XmlElement logoutRequest,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // Concrete HttpRequest overload of the redirect receiver; its body and messages mirror
            // the HttpRequestBase version.
            try
            {
                // relayState comes back as the binding found it in the request; this method
                // neither checks nor changes it.
                HTTPRedirectBinding.ReceiveRequest(httpRequest, out logoutRequest, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Same wrapping message as the other overload.
                throw new SAMLProfileException("Failed to receive logout request by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives a logout request by HTTP-Post.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveLogoutRequestByHTTPPost(HttpRequestBase httpRequest, out XmlElement logoutRequest,
            out string relayState)
        {
            // The post receiver has no key and no signed output, so this method does nothing about
            // signatures; any signature inside the posted element is left to the caller to examine
            // on logoutRequest.
            try
            {
                // Only two out values are produced here: the request element and the relay state
                // read from the posted form.
                HTTPPostBinding.ReceiveRequest(httpRequest, out logoutRequest, out relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures while reading the form are wrapped with the post-specific
                // receive message.
                throw new SAMLProfileException("Failed to receive logout request by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receives a logout request by HTTP-Post.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveLogoutRequestByHTTPPost(HttpRequest httpRequest, out XmlElement logoutRequest,
            out string relayState)
        {
            try
            {
                // Forwards the concrete HttpRequest to the binding's overload for that type.
                HTTPPostBinding.ReceiveRequest(httpRequest, out logoutRequest, out relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Message identical to the HttpRequestBase post receiver.
                throw new SAMLProfileException("Failed to receive logout request by HTTP post", exception);
            }
        }

        /// <summary>
        /// Sends a logout response by HTTP-Redirect.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key.</param>
        public static void SendLogoutResponseByHTTPRedirect(HttpResponseBase httpResponse, string destinationURL, XmlElement logoutResponse,
            string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            // Sends the logout response to destinationURL; the caller's relayState is passed on
            // unchanged.
            try
            {
                // key and signatureAlgorithm reach the binding's SendResponse with no check in
                // this method, just as in the request sender.
                HTTPRedirectBinding.SendResponse(httpResponse, destinationURL, logoutResponse, relayState, key, signatureAlgorithm);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // The wrapper message says "response", so a failure here is not confused in logs
                // with one from the request sender.
                throw new SAMLProfileException("Failed to send logout response by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Sends a logout response by HTTP-Redirect.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="key">Optional key.</param>
        public static void SendLogoutResponseByHTTPRedirect(HttpResponse httpResponse, string destinationURL, XmlElement logoutResponse,
            string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
        {
            // Concrete HttpResponse overload; keep it in step with the HttpResponseBase version
            // above.
            try
            {
                // Resolves to the binding's HttpResponse overload of SendResponse.
                HTTPRedirectBinding.SendResponse(httpResponse, destinationURL, logoutResponse, relayState, key, signatureAlgorithm);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send logout response by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Sends a logout response by HTTP-Post.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendLogoutResponseByHTTPPost(HttpResponseBase httpResponse, string destinationURL,
            XmlElement logoutResponse, string relayState)
        {
            // As with the post request sender, no key is passed, so the element is posted in the
            // form the caller built.
            try
            {
                // SendResponse receives the response element and relay state unchanged.
                HTTPPostBinding.SendResponse(httpResponse, destinationURL, logoutResponse, relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send logout response by HTTP post", exception);
            }
        }

        /// <summary>
        /// Sends a logout response by HTTP-Post.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        public static void SendLogoutResponseByHTTPPost(HttpResponse httpResponse, string destinationURL,
            XmlElement logoutResponse, string relayState)
        {
            // Concrete HttpResponse overload of the post response sender.
            try
            {
                // Same forwarding as the HttpResponseBase overload, to the binding's HttpResponse
                // variant.
                HTTPPostBinding.SendResponse(httpResponse, destinationURL, logoutResponse, relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send logout response by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receives a logout response by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Verifies if the logout response is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveLogoutResponseByHTTPRedirect(HttpRequestBase httpRequest, out XmlElement logoutResponse,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // Response-side twin of the redirect request receiver: the binding fills
            // logoutResponse, relayState and signed.
            try
            {
                // As with requests, signed is only reported; accepting or rejecting an unsigned
                // response is the caller's decision.
                HTTPRedirectBinding.ReceiveResponse(httpRequest, out logoutResponse, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Non-SAML failures are wrapped with the response-specific redirect message.
                throw new SAMLProfileException("Failed to receive logout response by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives a logout response by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="signed">Verifies if the logout response is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveLogoutResponseByHTTPRedirect(HttpRequest httpRequest, out XmlElement logoutResponse,
            out string relayState, out bool signed, AsymmetricAlgorithm key)
        {
            // Concrete HttpRequest overload with the same out values and failure rule.
            try
            {
                // key is forwarded unchanged to the binding's ReceiveResponse.
                HTTPRedirectBinding.ReceiveResponse(httpRequest, out logoutResponse, out relayState, out signed, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout response by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives a logout response by HTTP-Post.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveLogoutResponseByHTTPPost(HttpRequestBase httpRequest, out XmlElement logoutResponse,
            out string relayState)
        {
            // The form-post response receiver takes no key and reports no signed flag.
            try
            {
                // Fills logoutResponse and relayState from the posted form.
                HTTPPostBinding.ReceiveResponse(httpRequest, out logoutResponse, out relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout response by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receives a logout response by HTTP-Post.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutResponse">Logout response.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveLogoutResponseByHTTPPost(HttpRequest httpRequest, out XmlElement logoutResponse,
            out string relayState)
        {
            try
            {
                // Concrete HttpRequest forwarding to the same post binding method.
                HTTPPostBinding.ReceiveResponse(httpRequest, out logoutResponse, out relayState);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout response by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receives a logout message by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutMessage">Logout message.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="isRequest">Verifies if the message is a logout request.</param>
        /// <param name="signed">Verifies if the logout message is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveLogoutMessageByHTTPRedirect(HttpRequestBase httpRequest, out XmlElement logoutMessage,
            out string relayState, out bool isRequest, out bool signed, AsymmetricAlgorithm key)
        {
            // For an endpoint that may get either a logout request or a logout response at one
            // URL; the caller does not need to know in advance which kind will arrive.
            try
            {
                // isRequest tells the caller which kind logoutMessage is, so it can choose between
                // request handling and response handling; signed is reported as in the single-kind
                // receivers.
                HTTPRedirectBinding.ReceiveMessage(httpRequest, out logoutMessage, out relayState, out isRequest, out signed, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // The wrapper says "message" rather than request or response, because the kind may
                // not be known when the failure happens.
                throw new SAMLProfileException("Failed to receive logout message by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives a logout message by HTTP-Redirect.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutMessage">Logout message.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="isRequest">Verifies if the message is a logout request.</param>
        /// <param name="signed">Verifies if the logout message is signed.</param>
        /// <param name="key">Optional key.</param>
        public static void ReceiveLogoutMessageByHTTPRedirect(HttpRequest httpRequest, out XmlElement logoutMessage,
            out string relayState, out bool isRequest, out bool signed, AsymmetricAlgorithm key)
        {
            // Concrete HttpRequest overload of the combined redirect receiver.
            try
            {
                // Produces the same four out values as the HttpRequestBase overload.
                HTTPRedirectBinding.ReceiveMessage(httpRequest, out logoutMessage, out relayState, out isRequest, out signed, key);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout message by HTTP redirect", exception);
            }
        }

        /// <summary>
        /// Receives a logout message by HTTP-Post.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutMessage">Logout message.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="isRequest">Verifies if the message is a logout request.</param>
        public static void ReceiveLogoutMessageByHTTPPost(HttpRequestBase httpRequest, out XmlElement logoutMessage,
            out string relayState, out bool isRequest)
        {
            // Form-post counterpart of the combined receiver; it has no key and no signed flag.
            try
            {
                // isRequest comes from the binding and is the caller's only sign of which kind
                // logoutMessage is.
                HTTPPostBinding.ReceiveMessage(httpRequest, out logoutMessage, out relayState, out isRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout message by HTTP post", exception);
            }
        }

        /// <summary>
        /// Receives a logout message by HTTP-Post.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="logoutMessage">Logout message.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="isRequest">Verifies if the message is a logout request.</param>
        public static void ReceiveLogoutMessageByHTTPPost(HttpRequest httpRequest, out XmlElement logoutMessage,
            out string relayState, out bool isRequest)
        {
            try
            {
                // Concrete HttpRequest overload, forwarding to the same binding method.
                HTTPPostBinding.ReceiveMessage(httpRequest, out logoutMessage, out relayState, out isRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout message by HTTP post", exception);
            }
        }

        #region HTTP Artifact
        /// <summary>
        /// Sends an artifact by HTTP-Artifact.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="sendArtifactInForm">Specifies that the artifact should be sent in an HTML form, instead of a query string.</param>
        public static void SendArtifactByHTTPArtifact(HttpResponseBase httpResponse, string destinationURL,
            HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
        {
            try
            {
                // Exactly one binding call runs: true writes the artifact into an HTML form, false
                // places it in the query string of the destination URL.
                if (sendArtifactInForm)
                {
                    // Form delivery; relayState travels with the artifact.
                    HTTPArtifactBinding.SendArtifactInForm(httpResponse, destinationURL, httpArtifact, relayState);
                }
                else
                {
                    // Query-string delivery of the same artifact and relay state.
                    HTTPArtifactBinding.SendArtifactInQueryString(httpResponse, destinationURL, httpArtifact, relayState);
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // One message covers both delivery paths, so the InnerException and stack trace
                // show which path failed.
                throw new SAMLProfileException("Failed to send artifact by HTTP artifact", exception);
            }
        }

        /// <summary>
        /// Sends an artifact by HTTP-Artifact.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="relayState">Relay state.</param>
        /// <param name="sendArtifactInForm">Specifies that the artifact should be sent in an HTML form, instead of a query string.</param>
        public static void SendArtifactByHTTPArtifact(HttpResponse httpResponse, string destinationURL,
            HTTPArtifact httpArtifact, string relayState, bool sendArtifactInForm)
        {
            try
            {
                // Same branch as the HttpResponseBase overload; sendArtifactInForm alone picks the
                // binding method.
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

        /// <summary>
        /// Receives an artifact by HTTP-Artifact.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="artifactInForm">Specifies whether the artifact was received in an HTML form, instead of a query string.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveArtifactByHTTPArtifact(HttpRequestBase httpRequest, bool artifactInForm,
            out HTTPArtifact httpArtifact, out string relayState)
        {
            try
            {
                // artifactInForm must match how the sender delivered the artifact, because only
                // that one location is read: true reads the form, false reads the query string.
                if (artifactInForm)
                {
                    // Reads httpArtifact and relayState from the posted form.
                    HTTPArtifactBinding.ReceiveArtifactInForm(httpRequest, out httpArtifact, out relayState);
                }
                else
                {
                    // Reads httpArtifact and relayState from the query string.
                    HTTPArtifactBinding.ReceiveArtifactInQueryString(httpRequest, out httpArtifact, out relayState);
                }
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Both read paths share one message, so a parse failure from either path looks the
                // same in this message and differs only in the InnerException.
                throw new SAMLProfileException("Failed to receive artifact by HTTP artifact", exception);
            }
        }

        /// <summary>
        /// Receives an artifact by HTTP-Artifact.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <param name="artifactInForm">Specifies whether the artifact was received in an HTML form, instead of a query string.</param>
        /// <param name="httpArtifact">HTTP artifact.</param>
        /// <param name="relayState">Relay state.</param>
        public static void ReceiveArtifactByHTTPArtifact(HttpRequest httpRequest, bool artifactInForm,
            out HTTPArtifact httpArtifact, out string relayState)
        {
            try
            {
                // Concrete HttpRequest overload; same branching on artifactInForm.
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
        #endregion
        /// <summary>
        /// Sends a logout request and receives a logout response by SOAP.
        /// </summary>
        /// <param name="destinationURL">Destination URL.</param>
        /// <param name="logoutRequest">Logout request.</param>
        /// <returns>Logout response.</returns>
        public static XmlElement SendLogoutRequestReceiveLogoutResponseBySOAP(string destinationURL, XmlElement logoutRequest)
        {
            // There is no HTTP request or response parameter, because this exchange goes straight
            // to destinationURL over the back channel instead of through the user's browser.
            try
            {
                // The call returns only once the binding hands back the peer's response element,
                // so the calling thread waits for the whole round trip. SOAPBinding is written
                // with its full namespace, which fixes which type is meant.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.SendRequestReceiveResponse(destinationURL, logoutRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                // Sending and receiving share one message, so only the InnerException shows which
                // half of the round trip failed.
                throw new SAMLProfileException("Failed to send/receive logout request/response by SOAP", exception);
            }
        }

        /// <summary>
        /// Receives a logout request by SOAP.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <returns>Logout request.</returns>
        public static XmlElement ReceiveLogoutRequestBySOAP(HttpRequestBase httpRequest)
        {
            // Reads a logout request sent over SOAP from httpRequest; the reply goes out later
            // through SendLogoutResponseBySOAP on the same exchange.
            try
            {
                // The returned element is whatever the binding got from the request; this method
                // does not check its contents.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.ReceiveRequest(httpRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout request by SOAP", exception);
            }
        }

        /// <summary>
        /// Receives a logout request by SOAP.
        /// </summary>
        /// <param name="httpRequest">HTTP request.</param>
        /// <returns>Logout request.</returns>
        public static XmlElement ReceiveLogoutRequestBySOAP(HttpRequest httpRequest)
        {
            try
            {
                // Concrete HttpRequest overload; same return value and wrapping.
                return ComponentSpace.SAML2.Bindings.SOAPBinding.ReceiveRequest(httpRequest);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to receive logout request by SOAP", exception);
            }
        }

        /// <summary>
        /// Sends a logout response by SOAP.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="logoutResponse">Logout response.</param>
        public static void SendLogoutResponseBySOAP(HttpResponseBase httpResponse, XmlElement logoutResponse)
        {
            // There is no destination URL: the response is written to httpResponse as the reply to
            // the SOAP request received through ReceiveLogoutRequestBySOAP.
            try
            {
                // logoutResponse is forwarded unchanged; no key is taken here, so nothing in this
                // call signs the element.
                ComponentSpace.SAML2.Bindings.SOAPBinding.SendResponse(httpResponse, logoutResponse);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send logout response by SOAP", exception);
            }
        }

        /// <summary>
        /// Sends a logout response by SOAP.
        /// </summary>
        /// <param name="httpResponse">HTTP response.</param>
        /// <param name="logoutResponse">Logout response.</param>
        public static void SendLogoutResponseBySOAP(HttpResponse httpResponse, XmlElement logoutResponse)
        {
            try
            {
                // Concrete HttpResponse overload of the SOAP reply.
                ComponentSpace.SAML2.Bindings.SOAPBinding.SendResponse(httpResponse, logoutResponse);
            }
            catch (SAMLException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new SAMLProfileException("Failed to send logout response by SOAP", exception);
            }
        }
    }
}
