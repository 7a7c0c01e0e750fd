/*
 * Carries out the SAML single logout exchange between the local provider and one partner, with
 * most steps offered for both HttpRequestBase/HttpResponseBase and the ASP.NET
 * HttpRequest/HttpResponse types. As initiator, CreateLogoutRequest reads the partner's stored SSO
 * session, records the new request ID as the pending response and SendLogoutRequest delivers it;
 * ProcessLogoutResponse later verifies the reply and matches its InResponseTo against that ID. As
 * responder, ProcessLogoutRequest verifies the incoming request and stores its ID, which
 * CreateLogoutResponse and SendLogoutResponse then answer. Every step reads and writes the one
 * ProviderSessionState passed to the constructor.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Xml;

using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Notifications;
using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Utility;

#endregion

namespace ComponentSpace.SAML2
{
    /// <summary>
    /// SAML Provider is an entity acting in the role of a SAML authority, requester or responder.
    /// </summary>
	public abstract class SAMLProvider
	{
		#region Methods

        /// <summary>
        /// Reads the whole stream as text and then rewinds it to the start, so later readers still
        /// see the full content; the stream must therefore support seeking, or Seek throws.
        /// </summary>
        internal static String PeekToEnd(Stream stream)
        {
            // The reader is not disposed, because disposing a StreamReader also closes the stream
            // it wraps, which would make the rewind below pointless.
            StreamReader reader = new StreamReader(stream);
            String text = reader.ReadToEnd();

            stream.Seek(0, SeekOrigin.Begin);

            return text;
        }

        /// <summary>
        /// Only tests whether the text begins with '&lt;', so any XML body counts; for example,
        /// "&lt;Envelope&gt;" returns true, while " &lt;Envelope&gt;" (leading space) or an empty
        /// string returns false.
        /// </summary>
        internal static bool IsSoap(String text)
        {
            if (String.IsNullOrEmpty(text) || !text.StartsWith("<"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tries the message's own Issuer element first and falls back to any issuer found in the
        /// element, throwing when neither yields a non-empty name.
        /// </summary>
        internal static String GetIssuerName(XmlElement xmlElement)
        {
            String issuerName = Issuer.GetIssuerName(xmlElement);

            if (String.IsNullOrEmpty(issuerName))
            {
                issuerName = Issuer.GetAnyIssuerName(xmlElement);
            }

            if (String.IsNullOrEmpty(issuerName))
            {
                throw new SAMLException("The SAML message does not include an issuer.");
            }

            return issuerName;
        }

        /// <summary>
        /// Chooses the binding from the HTTP method: GET is read as HTTP-Redirect, which can carry
        /// a query-string signature and its algorithm, and every other method is read as HTTP-POST.
        /// </summary>
        internal static void ReceiveLogoutMessage(HttpRequestBase httpRequest, out XmlElement logoutMessageElement,
            out string relayState, out string signatureAlgorithm, out String signature, out bool isRequest)
        {
            // Pre-set to null because the POST branch does not assign these out parameters, and C#
            // requires every out parameter to be assigned before returning.
            signatureAlgorithm = null;
            signature = null;

            if (httpRequest.RequestType == "GET") 
            {
                HTTPRedirectBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out signatureAlgorithm, out signature, out isRequest);
            }
            else
            {
                HTTPPostBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out isRequest);
            }
        }

        /// <summary>
        /// Delivers a logout request built by CreateLogoutRequest to the partner's single logout
        /// URL, throwing if that URL is missing or the configured binding is neither Redirect nor
        /// POST.
        /// </summary>
        internal void SendLogoutRequest(HttpResponseBase httpResponse, XmlElement logoutRequestElement)
        {
            if (String.IsNullOrEmpty(partnerProviderConfiguration.SingleLogoutServiceUrl))
            {
                throw new SAMLException(String.Format("A logout URL has not been configured for partner provider {0}.", partnerProviderConfiguration.Name));
            }

            switch (partnerProviderConfiguration.SingleLogoutServiceBinding)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                {
                    AsymmetricAlgorithm signingKey = null;

                    // With Redirect the signature is produced by the binding from this private
                    // key, since CreateLogoutRequest skips XML signing for the Redirect binding.
                    if (partnerProviderConfiguration.SignLogoutRequest)
                    {
                        X509Certificate2 localCertificate = SAMLConfiguration.Current.GetLocalCertificate();
                        signingKey = (AsymmetricAlgorithm)localCertificate.PrivateKey;
                    }

                    // The relay state is null because no relay state is kept for a request this
                    // provider starts.
                    HTTPRedirectBinding.SendRequest(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl,
                        logoutRequestElement, null, signingKey);
                    break;
                }

                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                {
                    // No key is passed here because, when SignLogoutRequest is set,
                    // CreateLogoutRequest has already embedded an XML signature for any binding
                    // other than Redirect.
                    HTTPPostBinding.SendRequest(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl, logoutRequestElement, null);
                    break;
                }

                default:
                {
                    throw new SAMLException(String.Format("The logout binding type {0} is invalid.", partnerProviderConfiguration.SingleLogoutServiceBinding));
                }
            }
        }

        /// <summary>
        /// Sends the answer to a partner's logout request; it reads the relay state from
        /// PendingResponseState, so that state must already exist or a NullReferenceException is
        /// thrown before any binding is chosen.
        /// </summary>
        internal void SendLogoutResponse(HttpResponseBase httpResponse, XmlElement logoutResponseElement)
        {
            if (String.IsNullOrEmpty(partnerProviderConfiguration.SingleLogoutServiceUrl))
            {
                throw new SAMLException(String.Format("A logout URL has not been configured for partner provider {0}.", partnerProviderConfiguration.Name));
            }

            String relayState = providerSessionState.PendingResponseState.RelayState;

            switch (partnerProviderConfiguration.SingleLogoutServiceBinding)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                {
                    AsymmetricAlgorithm signingKey = null;

                    if (partnerProviderConfiguration.SignLogoutResponse)
                    {
                        X509Certificate2 localCertificate = SAMLConfiguration.Current.GetLocalCertificate();
                        signingKey = (AsymmetricAlgorithm)localCertificate.PrivateKey;
                    }

                    // For Redirect the binding signs with the local private key when
                    // SignLogoutResponse is set; for POST the signature, if any, was added by
                    // CreateLogoutResponse.
                    HTTPRedirectBinding.SendResponse(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl,
                        logoutResponseElement, relayState, signingKey);
                    break;
                }

                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                {
                    HTTPPostBinding.SendResponse(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl, logoutResponseElement, relayState);
                    break;
                }

                default:
                {
                    throw new SAMLException(String.Format("The logout binding type {0} is invalid.", partnerProviderConfiguration.SingleLogoutServiceBinding));
                }
            }
        }

        /// <summary>
        /// Returns at once when the partner is not required to sign logout requests; otherwise it
        /// throws SAMLSignatureException unless a signature is present and valid.
        /// </summary>
        internal void VerifyLogoutRequestSignature(HttpRequestBase httpRequest, XmlElement logoutRequestElement, String signatureAlgorithm, String signature)
        {
            if (!partnerProviderConfiguration.WantLogoutRequestSigned)
            {
                return;
            }

            // Stays null when UseEmbeddedCertificate is set and no query-string signature came
            // with the message; that null is then what Verify receives in the XML-signature
            // branch.
            X509Certificate2 partnerCertificate = null;
            
            // Only resolve the partner certificate if we know it is embedded in the signature or
            // if we will need it to verify the signature.
            if (!String.IsNullOrEmpty(signature) ||
                !partnerProviderConfiguration.UseEmbeddedCertificate)
            {
                partnerCertificate = SAMLConfiguration.Current.GetPartnerCertificate(partnerProviderConfiguration);
            }

            // An empty signature means no Redirect query-string signature, so the XML signature
            // inside the element is checked instead; for example, a POST request with
            // WantLogoutRequestSigned set and no ds:Signature throws "isn't signed".
            if (String.IsNullOrEmpty(signature))
            {
                if (!SAMLMessageSignature.IsSigned(logoutRequestElement))
                {
                    throw new SAMLSignatureException("The logout request isn't signed.");
                }

                if (!SAMLMessageSignature.Verify(logoutRequestElement, partnerCertificate))
                {
                    throw new SAMLSignatureException("The logout request signature failed to verify.");
                }
            }
            else
            {
                // A query-string signature is checked against the partner certificate's public
                // key, which the condition above has always resolved in this branch.
                AsymmetricAlgorithm key = partnerCertificate.PublicKey.Key;

                HTTPRedirectBinding.VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
            }
        }

        /// <summary>
        /// Follows the same rules as VerifyLogoutRequestSignature, but keyed on
        /// WantLogoutResponseSigned and applied to a logout response element.
        /// </summary>
        internal void VerifyLogoutResponseSignature(HttpRequestBase httpRequest, XmlElement logoutResponseElement,
            String signatureAlgorithm, String signature)
        {
            if (!partnerProviderConfiguration.WantLogoutResponseSigned)
            {
                return;
            }

            X509Certificate2 partnerCertificate = null;

            // Only resolve the partner certificate if we know it is embedded in the signature or
            // if we will need it to verify the signature.
            if (!String.IsNullOrEmpty(signature) ||
                !partnerProviderConfiguration.UseEmbeddedCertificate)
            {
                partnerCertificate = SAMLConfiguration.Current.GetPartnerCertificate(partnerProviderConfiguration);
            }

            if (String.IsNullOrEmpty(signature))
            {
                if (!SAMLMessageSignature.IsSigned(logoutResponseElement))
                {
                    throw new SAMLSignatureException("The logout response isn't signed.");
                }

                if (!SAMLMessageSignature.Verify(logoutResponseElement, partnerCertificate))
                {
                    throw new SAMLSignatureException("The logout response signature failed to verify.");
                }
            }
            else
            {
                AsymmetricAlgorithm key = partnerCertificate.PublicKey.Key;

                // The query-string signature of a Redirect response is checked with the same
                // helper used for requests, with the partner's public key.
                HTTPRedirectBinding.VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
            }
        }

        /// <summary>
        /// Must run before CreateLogoutResponse: it verifies the signature first, so a rejected
        /// request changes no session state, then records the request ID that the response will
        /// answer and returns the partner's logout reason.
        /// </summary>
        internal void ProcessLogoutRequest(HttpRequestBase httpRequest, XmlElement logoutRequestElement,
            String signatureAlgorithm, String signature, out String logoutReason)
        {
            VerifyLogoutRequestSignature(httpRequest, logoutRequestElement,
                signatureAlgorithm, signature);

            LogoutRequest logoutRequest = new LogoutRequest(logoutRequestElement);

            // Double check that we have a session to this partner.
            if (!providerSessionState.SSOSessions.ContainsKey(partnerProviderConfiguration.Name))
            {
                Diagnostics.Verbose("There is no SSO session to partner {0} to logout.", partnerProviderConfiguration.Name);
            }

            // Ready to send the logout response.
            providerSessionState.PendingResponseState.InResponseTo = logoutRequest.ID;

            logoutReason = logoutRequest.Reason;
        }

        /// <summary>
        /// Verifies the reply to a request sent by CreateLogoutRequest and correlates it through
        /// CheckPendingResponseState; a non-success status is only logged, so local logout can
        /// still go on.
        /// </summary>
        internal void ProcessLogoutResponse(HttpRequestBase httpRequest, XmlElement logoutResponseElement,
            String signatureAlgorithm, String signature)
        {
            VerifyLogoutResponseSignature(httpRequest, logoutResponseElement,
                signatureAlgorithm, signature);

            LogoutResponse logoutResponse = new LogoutResponse(logoutResponseElement);

            if (!logoutResponse.IsSuccess())
            {
                Diagnostics.Verbose("The logout response status code indicates a failure but logout will continue.");
            }

            // Without a pending state no request was recorded, so there is nothing to correlate
            // the reply with.
            if (providerSessionState.PendingResponseState == null)
            {
                throw new SAMLException("A logout response was unexpectedly received.");
            }

            CheckPendingResponseState(logoutResponse.InResponseTo);
        }

        // ASP.NET version.
        internal static void ReceiveLogoutMessage(HttpRequest httpRequest, out XmlElement logoutMessageElement, 
            out string relayState, out string signatureAlgorithm, out String signature, out bool isRequest)
        {
            signatureAlgorithm = null;
            signature = null;

            if (httpRequest.RequestType == "GET")
            {
                HTTPRedirectBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out signatureAlgorithm, out signature, out isRequest);
            }
            else
            {
                HTTPPostBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out isRequest);
            }
        }

        /// <summary>
        /// Throws unless the pending state names this partner and the message's InResponseTo is
        /// non-empty and equals the stored ID; for example, stored "_a1" with received "_b2" throws
        /// the mismatch error. PendingResponseState must be non-null.
        /// </summary>
        internal void CheckPendingResponseState(String inResponseTo)
        {
            // Can check the issuer as PendingResponse is inside the ASP.NET session state and wouldn't have
            // been found under a different issuer provider alias.
            if (partnerProviderConfiguration.Name != providerSessionState.PendingResponseState.PartnerName)
            {
                throw new SAMLException(String.Format("The SAML message issuer {0} does not match the expected issuer {1}.",
                    partnerProviderConfiguration.Name, providerSessionState.PendingResponseState.PartnerName));
            }

            if (String.IsNullOrEmpty(inResponseTo))
            {
                throw new SAMLException("The SAML message does not contain an InResponseTo attribute.");
            }

            if (inResponseTo != providerSessionState.PendingResponseState.InResponseTo)
            {
                throw new SAMLException(String.Format("The SAML message InResponseTo {0} does not match the expected InResponseTo {1}.",
                    inResponseTo, providerSessionState.PendingResponseState.InResponseTo));
            }
        }

        /// <summary>
        /// Records the partner's NameID and session indexes from the assertion so a later
        /// CreateLogoutRequest can name the sessions to end.
        /// </summary>
        internal void SaveSessionState(SAMLAssertion samlAssertion)
        {
            SSOSessionState ssoSessionState = new SSOSessionState();

            ssoSessionState.PartnerName = partnerProviderConfiguration.Name;

            if (samlAssertion.Subject != null && samlAssertion.Subject.NameID != null)
            {
                ssoSessionState.NameID = samlAssertion.Subject.NameID;
            }

            // Save the session indexes for SAML logout.
            foreach (AuthnStatement authenticationStatement in samlAssertion.GetAuthenticationStatements())
            {
                if (!String.IsNullOrEmpty(authenticationStatement.SessionIndex) &&
                    !ssoSessionState.SessionIndexes.ContainsKey(authenticationStatement.SessionIndex))
                {
                    ssoSessionState.SessionIndexes.Add(authenticationStatement.SessionIndex, authenticationStatement.SessionIndex);
                }
            }

            // Save SSO session state. Currently we only store a 'session' per partner.
            providerSessionState.SSOSessions[ssoSessionState.PartnerName] = ssoSessionState;
        }

        /// <summary>
        /// Needs an SSO session saved for this partner by SaveSessionState, or it throws; it leaves
        /// that session in place and overwrites any earlier PendingResponseState.
        /// </summary>
        internal XmlElement CreateLogoutRequest(String logoutReason)
        {
            // Must check the session 'state' exists before we can logout.
            if (!providerSessionState.SSOSessions.ContainsKey(partnerProviderConfiguration.Name))
            {
                throw new SAMLException(String.Format("There is no SSO session to partner {0} to logout.", partnerProviderConfiguration.Name));
            }

            SSOSessionState ssoSessionState = providerSessionState.SSOSessions[partnerProviderConfiguration.Name];

            LogoutRequest logoutRequest = new LogoutRequest();

            logoutRequest.Destination = partnerProviderConfiguration.SingleLogoutServiceUrl;
            logoutRequest.Issuer = new Issuer(localProviderConfiguration.Name);
            // Example: with a LogoutRequestLifeTime of 5 minutes and the current UTC time
            // 10:00:00, NotOnOrAfter is 10:05:00 UTC.
            logoutRequest.NotOnOrAfter = DateTime.UtcNow.Add(partnerProviderConfiguration.LogoutRequestLifeTime);
            logoutRequest.Reason = logoutReason;
            logoutRequest.NameID = ssoSessionState.NameID;

            // Each stored index becomes one SessionIndex element, in the dictionary's key order.
            if (ssoSessionState.SessionIndexes != null)
            {
                foreach (String sessionIndex in ssoSessionState.SessionIndexes.Keys)
                {
                    SessionIndex sessionIndexElement = new SessionIndex(sessionIndex);
                    logoutRequest.SessionIndexes.Add(sessionIndexElement);
                }
            }

            // Save the pending response state for when the logout response is received.
            providerSessionState.PendingResponseState = new PendingResponseState(partnerProviderConfiguration.Name, null, logoutRequest.ID, null);
            
            XmlElement logoutRequestElement = logoutRequest.ToXml();

            // Sign the logout request if required by HTTP-POST and configured for signing.
            if (partnerProviderConfiguration.SingleLogoutServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" && partnerProviderConfiguration.SignLogoutRequest)
            {
                X509Certificate2 localCertificate = SAMLConfiguration.Current.GetLocalCertificate();
                SAMLMessageSignature.Generate(logoutRequestElement, localCertificate.PrivateKey, localCertificate, null, localProviderConfiguration.DigestMethod, localProviderConfiguration.SignatureMethod);
            }

            return logoutRequestElement;
        }

        /// <summary>
        /// HttpResponse overload of SendLogoutRequest with the same URL check, binding switch and
        /// signing rules.
        /// </summary>
        internal void SendLogoutRequest(HttpResponse httpResponse, XmlElement logoutRequestElement)
        {
            if (String.IsNullOrEmpty(partnerProviderConfiguration.SingleLogoutServiceUrl))
            {
                throw new SAMLException(String.Format("A logout URL has not been configured for partner provider {0}.", partnerProviderConfiguration.Name));
            }

            switch (partnerProviderConfiguration.SingleLogoutServiceBinding)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                {
                    AsymmetricAlgorithm signingKey = null;
                    
                    if (partnerProviderConfiguration.SignLogoutRequest)
                    {
                        X509Certificate2 localCertificate = SAMLConfiguration.Current.GetLocalCertificate();
                        signingKey = (AsymmetricAlgorithm)localCertificate.PrivateKey;
                    }

                    HTTPRedirectBinding.SendRequest(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl,
                        logoutRequestElement, null, signingKey);
                    break;
                }

                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                {
                    HTTPPostBinding.SendRequest(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl, logoutRequestElement, null);
                    break;
                }

                default:
                {
                    throw new SAMLException(String.Format("The logout binding type {0} is invalid.", partnerProviderConfiguration.SingleLogoutServiceBinding));
                }
            }
        }

        /// <summary>
        /// Builds the answer to the request recorded by ProcessLogoutRequest, so
        /// PendingResponseState must be set; an empty or null error message gives a Success status,
        /// and any other text gives Responder with that text.
        /// </summary>
        internal XmlElement CreateLogoutResponse(String errorMessage)
        {
            LogoutResponse logoutResponse = new LogoutResponse();

            logoutResponse.Destination = partnerProviderConfiguration.SingleLogoutServiceUrl;
            logoutResponse.Issuer = new Issuer(localProviderConfiguration.Name);
            logoutResponse.InResponseTo = providerSessionState.PendingResponseState.InResponseTo;
            logoutResponse.Status = new Status(String.IsNullOrEmpty(errorMessage) ? "urn:oasis:names:tc:SAML:2.0:status:Success" : "urn:oasis:names:tc:SAML:2.0:status:Responder", errorMessage);
            
            XmlElement logoutResponseElement = logoutResponse.ToXml();

            // As with requests, XML signing applies only to bindings other than Redirect; the
            // Redirect binding is signed in SendLogoutResponse.
            if (partnerProviderConfiguration.SignLogoutResponse &&
                partnerProviderConfiguration.SingleLogoutServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
            {
                X509Certificate2 localCertificate = SAMLConfiguration.Current.GetLocalCertificate();
                SAMLMessageSignature.Generate(logoutResponseElement, localCertificate.PrivateKey, localCertificate, null, localProviderConfiguration.DigestMethod, localProviderConfiguration.SignatureMethod);
            }

            return logoutResponseElement;
        }

        /// <summary>
        /// HttpResponse overload of SendLogoutResponse: the relay state again comes from
        /// PendingResponseState, which must be non-null.
        /// </summary>
        internal void SendLogoutResponse(HttpResponse httpResponse, XmlElement logoutResponseElement)
        {
            if (String.IsNullOrEmpty(partnerProviderConfiguration.SingleLogoutServiceUrl))
            {
                throw new SAMLException(String.Format("A logout URL has not been configured for partner provider {0}.", partnerProviderConfiguration.Name));
            }

            String relayState = providerSessionState.PendingResponseState.RelayState;

            switch (partnerProviderConfiguration.SingleLogoutServiceBinding)
            {
                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
                {
                    AsymmetricAlgorithm signingKey = null;

                    if (partnerProviderConfiguration.SignLogoutResponse)
                    {
                        X509Certificate2 localCertificate = SAMLConfiguration.Current.GetLocalCertificate();
                        signingKey = (AsymmetricAlgorithm)localCertificate.PrivateKey;
                    }

                    HTTPRedirectBinding.SendResponse(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl,
                        logoutResponseElement, relayState, signingKey);
                    break;
                }

                case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
                {
                    HTTPPostBinding.SendResponse(httpResponse, partnerProviderConfiguration.SingleLogoutServiceUrl, logoutResponseElement, relayState);
                    break;
                }

                default:
                {
                    throw new SAMLException(String.Format("The logout binding type {0} is invalid.", partnerProviderConfiguration.SingleLogoutServiceBinding));
                }
            }
        }

        /// <summary>
        /// HttpRequest overload of VerifyLogoutRequestSignature: the certificate lookup stays null
        /// only with UseEmbeddedCertificate set and no query-string signature.
        /// </summary>
        internal void VerifyLogoutRequestSignature(HttpRequest httpRequest, XmlElement logoutRequestElement,
            String signatureAlgorithm, String signature)
        {
            if (!partnerProviderConfiguration.WantLogoutRequestSigned)
            {
                return;
            }

            X509Certificate2 partnerCertificate = null;

            // Only resolve the partner certificate if we know it is embedded in the signature or
            // if we will need it to verify the signature.
            if (!String.IsNullOrEmpty(signature) ||
                !partnerProviderConfiguration.UseEmbeddedCertificate)
            {
                partnerCertificate = SAMLConfiguration.Current.GetPartnerCertificate(partnerProviderConfiguration);
            }

            if (String.IsNullOrEmpty(signature))
            {
                if (!SAMLMessageSignature.IsSigned(logoutRequestElement))
                {
                    throw new SAMLSignatureException("The logout request isn't signed.");
                }

                if (!SAMLMessageSignature.Verify(logoutRequestElement, partnerCertificate))
                {
                    throw new SAMLSignatureException("The logout request signature failed to verify.");
                }
            }
            else
            {
                AsymmetricAlgorithm key = partnerCertificate.PublicKey.Key;

                HTTPRedirectBinding.VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
            }
        }

        /// <summary>
        /// HttpRequest overload of VerifyLogoutResponseSignature: skipped unless
        /// WantLogoutResponseSigned, otherwise checks either the XML signature or the query-string
        /// signature.
        /// </summary>
        internal void VerifyLogoutResponseSignature(HttpRequest httpRequest, XmlElement logoutResponseElement,
            String signatureAlgorithm, String signature)
        {
            if (!partnerProviderConfiguration.WantLogoutResponseSigned)
            {
                return;
            }

            X509Certificate2 partnerCertificate = null;

            // Only resolve the partner certificate if we know it is embedded in the signature or
            // if we will need it to verify the signature.
            if (!String.IsNullOrEmpty(signature) ||
                !partnerProviderConfiguration.UseEmbeddedCertificate)
            {
                partnerCertificate = SAMLConfiguration.Current.GetPartnerCertificate(partnerProviderConfiguration);
            }

            if (String.IsNullOrEmpty(signature))
            {
                if (!SAMLMessageSignature.IsSigned(logoutResponseElement))
                {
                    throw new SAMLSignatureException("The logout response isn't signed.");
                }

                if (!SAMLMessageSignature.Verify(logoutResponseElement, partnerCertificate))
                {
                    throw new SAMLSignatureException("The logout response signature failed to verify.");
                }
            }
            else
            {
                AsymmetricAlgorithm key = partnerCertificate.PublicKey.Key;

                HTTPRedirectBinding.VerifyRequestSignature(httpRequest, signatureAlgorithm, signature, key);
            }
        }

        /// <summary>
        /// HttpRequest overload of ProcessLogoutRequest: verify first, log a missing session, then
        /// store the request ID for the response.
        /// </summary>
        internal void ProcessLogoutRequest(HttpRequest httpRequest, XmlElement logoutRequestElement,
            String signatureAlgorithm, String signature, out String logoutReason)
        {
            VerifyLogoutRequestSignature(httpRequest, logoutRequestElement,
                signatureAlgorithm, signature);

            LogoutRequest logoutRequest = new LogoutRequest(logoutRequestElement);

            // Double check that we have a session to this partner.
            if (!providerSessionState.SSOSessions.ContainsKey(partnerProviderConfiguration.Name))
            {
                Diagnostics.Verbose("There is no SSO session to partner {0} to logout.", partnerProviderConfiguration.Name);
            }

            // Ready to send the logout response.
            providerSessionState.PendingResponseState.InResponseTo = logoutRequest.ID;

            logoutReason = logoutRequest.Reason;
        }

        /// <summary>
        /// HttpRequest overload: correlation is checked before the status, so an unmatched reply
        /// throws even when its status is a failure, which here is then only logged.
        /// </summary>
        internal void ProcessLogoutResponse(HttpRequest httpRequest, XmlElement logoutResponseElement,
            String signatureAlgorithm, String signature)
        {
            VerifyLogoutResponseSignature(httpRequest, logoutResponseElement,
                signatureAlgorithm, signature);

            LogoutResponse logoutResponse = new LogoutResponse(logoutResponseElement);

            if (providerSessionState.PendingResponseState == null)
            {
                throw new SAMLException("A logout response was unexpectedly received.");
            }

            CheckPendingResponseState(logoutResponse.InResponseTo);

            if (!logoutResponse.IsSuccess())
            {
                Diagnostics.Verbose("The logout response status code indicates a failure but logout will continue.");
            }
        }
		#endregion

        #region Constructors

        /// <summary>
        /// Initialize a new instance of the <see cref="SAMLProvider"/> class.
        /// </summary>
        internal SAMLProvider(LocalProviderConfiguration localProviderConfiguration,
            PartnerProviderConfiguration partnerProviderConfiguration, ProviderSessionState providerSessionState)
        {
            // All three are kept for the provider's lifetime; the session state object is the one
            // every logout step reads and updates.
            this.localProviderConfiguration = localProviderConfiguration;
            this.partnerProviderConfiguration = partnerProviderConfiguration;
            this.providerSessionState = providerSessionState;
        }

        #endregion

        #region Fields

        private IList<ISAMLObserver> samlObservers = new List<ISAMLObserver>();
        private LocalProviderConfiguration localProviderConfiguration;
        private PartnerProviderConfiguration partnerProviderConfiguration;
        /// <summary>
        /// Shared by every method above: SaveSessionState fills SSOSessions, and the create and
        /// process methods set and read PendingResponseState to pair each request with its
        /// response.
        /// </summary>
        private ProviderSessionState providerSessionState;
        
        #endregion
	}
}
