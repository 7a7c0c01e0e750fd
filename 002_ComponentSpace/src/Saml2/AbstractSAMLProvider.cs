using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Metadata;
using ComponentSpace.SAML2.Notifications;
using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Schemas;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.XmlSecurity.Signature;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// Abstract SAML provider implementation.
	/// </summary>
	internal abstract class AbstractSAMLProvider
	{
		/// <summary>
		/// Gets the local provider configuration.
		/// </summary>
		public abstract LocalProviderConfiguration LocalProviderConfiguration {get;}

		/// <summary>
		/// Gets the partner provider configuration.
		/// </summary>
		public abstract PartnerProviderConfiguration PartnerProviderConfiguration {get;}

		/// <summary>
		/// Gets the provider session state.
		/// </summary>
		public abstract AbstractProviderSessionState ProviderSessionState {get;}

		/// <summary>
		/// Gets the local provider signature certificates.
		/// </summary>
		/// <returns>The certificates.</returns>
		public abstract IList<X509Certificate2> GetLocalProviderSignatureCertificates();

		/// <summary>
		/// Gets the partner provider signature certificates.
		/// </summary>
		/// <returns>The certificates.</returns>
		public abstract IList<X509Certificate2> GetPartnerProviderSignatureCertificates();

		/// <summary>
		/// Gets the partner provider encryption certificates.
		/// </summary>
		/// <returns>The certificates.</returns>
		public abstract IList<X509Certificate2> GetPartnerProviderEncryptionCertificates();

		/// <summary>
		/// Read to the end of the stream and reset its position.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>The text.</returns>
		public static string PeekToEnd(Stream stream)
		{
			try
			{
				StreamReader streamReader = new StreamReader(stream);
				string text = streamReader.ReadToEnd();
				stream.Seek(0, SeekOrigin.Begin);
				return text;
			}
			catch (Exception exception)
			{
				throw new SAMLProtocolException("The stream couldn't be peeked.", exception);
			}
		}

		/// <summary>
		/// Determines whether the text is a SOAP message.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>
		/// 	<c>true</c> if the text is a SOAP message; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsSoap(string text)
		{
			if (string.IsNullOrEmpty(text))
				return false;

			const string soapMessageStartTag = "<";

			return (text.StartsWith(soapMessageStartTag)) ? true : false;
		}

		/// <summary>
		/// Gets the issuer name from a SAML message.
		/// </summary>
		/// <param name="xmlElement">The XML message element.</param>
		/// <returns>The issuer name.</returns>
		public static string GetIssuerName(XmlElement xmlElement)
		{
			string issuerName = Issuer.GetIssuerName(xmlElement);

			// Fall back to checking for a member of the providers attribute statement, 
			// mostly for handling SSO messages.
			if (string.IsNullOrEmpty(issuerName))
				issuerName = Issuer.GetAnyIssuerName(xmlElement);

			if (string.IsNullOrEmpty(issuerName))
				throw new SAMLProtocolException("The SAML message does not include an issuer.");

			return issuerName;
		}

		/// <summary>
		/// Validates the SAML message XML against the SAML schemas.
		/// </summary>
		/// <param name="xmlElement">The SAML message XML element .</param>
		public static void ValidateXml(XmlElement xmlElement)
		{
			if (!SAMLController.ValidateMessagesAgainstSchema)
				return; // Validation is disabled.

			// Validate against the schemas.
			SAMLValidator samlValidator = new SAMLValidator();
			bool isValid = samlValidator.Validate(xmlElement);
						
			if (!isValid)
				throw new SAMLSchemaValidationException("The XML failed to validate against the SAML XML Schemas.",
					samlValidator.Warnings, samlValidator.Errors);

			Diagnostics.Verbose("The XML validated against the SAML XML Schemas.");
		}

		/// <summary>
		/// Receives a SAML logout message using HTTP GET or HTTP POST.
		/// </summary>
		/// <param name="httpRequest">
		/// The HTTP request containing the SAML logout message.
		/// </param>
		/// <param name="logoutMessageElement">
		/// The logout XML element.
		/// </param>
		/// <param name="relayState">
		/// The relay state.
		/// </param>
		/// <param name="signatureAlgorithm">
		/// The signature algorithm if sent as query strings with HTTP redirect binding.
		/// </param>
		/// <param name="signature">
		/// The signature if sent as query strings with HTTP redirect binding.
		/// </param>
		/// <param name="isRequest">
		/// Indicates if this is a SAML logout request.
		/// </param>
		public static void ReceiveLogoutMessage(HttpRequestBase httpRequest, out XmlElement logoutMessageElement,
			out string relayState, out string signatureAlgorithm, out string signature, out bool isRequest)
		{
			signatureAlgorithm = null;
			signature = null;

			if (httpRequest.RequestType == HTTPRedirectBinding.HttpGetMethod)
				HTTPRedirectBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out signatureAlgorithm, out signature, out isRequest);				
			else
				HTTPPostBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out isRequest);

			// Notify that the SAML message has been received.
			SAMLObservable.OnSAMLMessageReceived(GetIssuerName(logoutMessageElement), logoutMessageElement, relayState);
		}

		/// <summary>
		/// Receives a SAML logout message using HTTP GET or HTTP POST.
		/// </summary>
		/// <param name="httpRequest">
		/// The HTTP request containing the SAML logout message.
		/// </param>
		/// <param name="logoutMessageElement">
		/// The logout XML element.
		/// </param>
		/// <param name="relayState">
		/// The relay state.
		/// </param>
		/// <param name="signatureAlgorithm">
		/// The signature algorithm if sent as query strings with HTTP redirect binding.
		/// </param>
		/// <param name="signature">
		/// The signature if sent as query strings with HTTP redirect binding.
		/// </param>
		/// <param name="isRequest">
		/// Indicates if this is a SAML logout request.
		/// </param>
		public static void ReceiveLogoutMessage(HttpRequest httpRequest, out XmlElement logoutMessageElement,
			out string relayState, out string signatureAlgorithm, out string signature, out bool isRequest)
		{
			signatureAlgorithm = null;
			signature = null;

			if (httpRequest.RequestType == HTTPRedirectBinding.HttpGetMethod)
				HTTPRedirectBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out signatureAlgorithm, out signature, out isRequest);
			else
				HTTPPostBinding.ReceiveMessage(httpRequest, out logoutMessageElement, out relayState, out isRequest);

			// Notify that the SAML message has been received.
			SAMLObservable.OnSAMLMessageReceived(GetIssuerName(logoutMessageElement), logoutMessageElement, relayState);
		}

		/// <summary>
		/// Validates a received SAML logout message XML. An exception is thrown if the SAML request
		/// is invalid.
		/// </summary>
		/// <param name="logoutMessageElement">The logout message XML element.</param>
		public static void ValidateLogoutMessage(XmlElement logoutMessageElement)
		{
			// Ensure that the logout message has been received.
			bool isLogoutRequest = Protocols.LogoutRequest.IsValid(logoutMessageElement);
			bool isSLOResponse = Protocols.LogoutResponse.IsValid(logoutMessageElement);

			if (!isLogoutRequest && !isSLOResponse)
				throw new SAMLProtocolException(string.Format("A SAML logout message was expected. Instead {0} was received.", logoutMessageElement.Name));

			ValidateXml(logoutMessageElement);
		}

		/// <summary>
		/// Verifies a HTTP redirect binding request signature.
		/// </summary>
		/// <param name="redirectURL">The redirect URL.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="x509Certificates">The certificates that the signature should be verified against.</param>
		/// <returns>
		/// <c>True</c> if the signature is verified; otherwise <c>false</c>. Will throw an exception if an error occurs.
		/// </returns>
		public static bool VerifyHTTPBindingRequestSignature(string redirectURL, string signatureAlgorithm, 
			string signature, IList<X509Certificate2> x509Certificates)
		{
			foreach (X509Certificate2 x509Certificate in x509Certificates)
			{
				try
				{
					HTTPRedirectBinding.VerifyRequestSignature(redirectURL, signatureAlgorithm, signature, CertificateHelper.GetPublicKey(x509Certificate));
					return true;
				}
				catch (Exception exception)
				{
					Diagnostics.Verbose(exception);
				}
			}

			return false;
		}

		/// <summary>
		/// Verifies a HTTP redirect binding response signature.
		/// </summary>
		/// <param name="redirectURL">The redirect URL.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="x509Certificates">The certificates that the signature should be verified against.</param>
		/// <returns>
		/// <c>True</c> if the signature is verified; otherwise <c>false</c>. Will throw an exception if an error occurs.
		/// </returns>
		public static bool VerifyHTTPBindingResponseSignature(string redirectURL, string signatureAlgorithm,
			string signature, IList<X509Certificate2> x509Certificates)
		{
			foreach (X509Certificate2 x509Certificate in x509Certificates)
			{
				try
				{
					HTTPRedirectBinding.VerifyResponseSignature(redirectURL, signatureAlgorithm, signature, CertificateHelper.GetPublicKey(x509Certificate));
					return true;
				}
				catch (Exception exception)
				{
					Diagnostics.Verbose(exception);
				}
			}

			return false;
		}

		/// <summary>
		/// Verifies a SAML message XML signature.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="x509Certificates">The certificates that the signature should be verified against.</param>
		/// <returns>
		/// <c>True</c> if the signature is verified; otherwise <c>false</c>. Will throw an exception if an error occurs.
		/// </returns>
		public static bool VerifySAMLMessageSignature(XmlElement xmlElement, IList<X509Certificate2> x509Certificates)
		{
			if (x509Certificates == null)
			{
				// No verification certificates so attempt to use one embedded in the signed element.
				return SAMLMessageSignature.Verify(xmlElement, (X509Certificate2)null);
			}

			foreach (X509Certificate2 x509Certificate in x509Certificates)
			{
				try
				{
					if (SAMLMessageSignature.Verify(xmlElement, x509Certificate))
						return true;
				}
				catch (Exception exception)
				{
					Diagnostics.Verbose(exception);
				}
			}

			return false;
		}

		/// <summary>
		/// Verifies a SAML assertion XML signature.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <param name="x509Certificates">The certificates that the signature should be verified against.</param>
		/// <returns>
		/// <c>True</c> if the signature is verified; otherwise <c>false</c>. Will throw an exception if an error occurs.
		/// </returns>
		public static bool VerifySAMLAssertionSignature(XmlElement xmlElement, IList<X509Certificate2> x509Certificates)
		{
			if (x509Certificates == null)
			{
				// No verification certificates so attempt to use one embedded in the signed element.
				return SAMLAssertionSignature.Verify(xmlElement, (X509Certificate2)null);
			}

			foreach (X509Certificate2 x509Certificate in x509Certificates)
			{
				try
				{
					if (SAMLAssertionSignature.Verify(xmlElement, x509Certificate))
						return true;
				}
				catch (Exception exception)
				{
					Diagnostics.Verbose(exception);
				}
			}

			return false;
		}

		/// <summary>
		/// Checks the destination against the destination URL.
		/// </summary>
		/// <param name="samlRequest">The SAML request.</param>
		/// <param name="destinationUrl">The destination URL.</param>
		public void CheckDestination(RequestAbstractType samlRequest, string destinationUrl)
		{
			if (PartnerProviderConfiguration.DisableDestinationCheck)
				return;

			if (string.IsNullOrEmpty(samlRequest.Destination))
			{
				Diagnostics.Verbose("The SAML request doesn't include a destination.");
				return;
			}

			if (string.IsNullOrEmpty(destinationUrl))
			{
				Diagnostics.Verbose("The SAML request destination won't be checked as the destination URL hasn't been specified.");
				return;
			}

			// Convert the destination URL to an absolute URI to permit an absolute
			// destination URI in the request message and to avoid issues if being
			// run behind proxy or load balancing nodes.
			destinationUrl = SAML.ToAbsoluteURL(destinationUrl, LocalProviderConfiguration.ResolveToHttps);

			if (!samlRequest.Destination.Equals(destinationUrl, StringComparison.OrdinalIgnoreCase))
				throw new SAMLProtocolException(string.Format(
					"The SAML request destination {0} doesn't match the expected destination {1}.", 
					samlRequest.Destination, destinationUrl));
		}

		/// <summary>
		/// Checks the destination against the destination URL.
		/// </summary>
		/// <param name="samlResponse">The SAML response.</param>
		/// <param name="destinationUrl">The destination URL.</param>
		public void CheckDestination(StatusResponseType samlResponse, string destinationUrl)
		{
			if (PartnerProviderConfiguration.DisableDestinationCheck)
				return;

			if (string.IsNullOrEmpty(samlResponse.Destination))
			{
				Diagnostics.Verbose("The SAML response doesn't include a destination.");
				return;
			}

			if (string.IsNullOrEmpty(destinationUrl))
			{
				Diagnostics.Verbose("The SAML response destination won't be checked as the destination URL hasn't been specified.");
				return;
			}

			// Convert the destination URL to an absolute URI to permit an absolute
			// destination URI in the request message and to avoid issues if being
			// run behind proxy or load balancing nodes.
			destinationUrl = SAML.ToAbsoluteURL(destinationUrl, LocalProviderConfiguration.ResolveToHttps);

			if (!samlResponse.Destination.Equals(destinationUrl, StringComparison.OrdinalIgnoreCase))
				throw new SAMLProtocolException(string.Format(
					"The SAML response destination {0} doesn't match the expected destination {1}.",
					samlResponse.Destination, destinationUrl));
		}

		/// <summary>
		/// Checks the pending response state.
		/// </summary>
		/// <param name="inResponseTo">The in response to.</param>
		public void CheckPendingResponseState(string inResponseTo)
		{
			if (PartnerProviderConfiguration.DisableInResponseToCheck)
				return;

			if (PartnerProviderConfiguration.Name != ProviderSessionState.PendingResponseState.PartnerName)
				throw new SAMLProtocolException(string.Format("The SAML message issuer {0} does not match the expected issuer {1}.", 
					PartnerProviderConfiguration.Name, ProviderSessionState.PendingResponseState.PartnerName));

			if (string.IsNullOrEmpty(inResponseTo))
				throw new SAMLProtocolException("The SAML message doesn't contain an InResponseTo attribute.");

			if (inResponseTo != ProviderSessionState.PendingResponseState.InResponseTo)
				throw new SAMLProtocolException(string.Format("The SAML message InResponseTo {0} doesn't match the expected InResponseTo {1}.", 
					inResponseTo, ProviderSessionState.PendingResponseState.InResponseTo));
		}

		/// <summary>
		/// Checks the logout response status.
		/// </summary>
		/// <param name="logoutResponse">The logout response.</param>
		private void CheckLogoutResponseStatus(LogoutResponse logoutResponse)
		{
			if (!logoutResponse.IsSuccess())
			{
				if (PartnerProviderConfiguration.DisableLogoutResponseStatusCheck)
				{
					// Although an error, carry on with the logout process.
					Diagnostics.Verbose("The logout response status code indicates a failure but logout will continue.");
				}
				else
				{
					string message = string.Empty;

					if (logoutResponse.Status != null)
						message = logoutResponse.Status.ToString();

					string exceptionMessage = string.Format("An error logout response status was received. {0}", message);

					throw new SAMLErrorStatusException(exceptionMessage, logoutResponse.Status);
				}
			}
		}

		/// <summary>
		/// Checks the digest method.
		/// </summary>
		/// <param name="digestMethod">The digest method.</param>
		public void CheckDigestMethod(string digestMethod)
		{
			// Check the digest method, if configured.
			if (string.IsNullOrEmpty(PartnerProviderConfiguration.WantDigestMethod))
				return;

			if (PartnerProviderConfiguration.WantDigestMethod != digestMethod)
				throw new SAMLSignatureException(string.Format("The expected digest method {0} doesn't match the actual digest method {1}.",
						PartnerProviderConfiguration.WantDigestMethod, digestMethod));
		}

		/// <summary>
		/// Checks the signature method.
		/// </summary>
		/// <param name="signatureMethod">The signature method.</param>
		public void CheckSignatureMethod(string signatureMethod)
		{
			// Check the signature method, if configured.
			if (string.IsNullOrEmpty(PartnerProviderConfiguration.WantSignatureMethod))
				return;

			if (!PartnerProviderConfiguration.WantSignatureMethod.Equals(signatureMethod, StringComparison.OrdinalIgnoreCase))
				throw new SAMLSignatureException(string.Format("The expected signature method {0} doesn't match the actual signature method {1}.",
					PartnerProviderConfiguration.WantSignatureMethod, signatureMethod));
		}

		/// <summary>
		/// Checks the digest and signature method.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public void CheckDigestAndSignatureMethods(XmlElement xmlElement)
		{
			CheckDigestMethod(XmlSignature.GetDigestMethod(xmlElement));
			CheckSignatureMethod(XmlSignature.GetSignatureMethod(xmlElement));
		}

		/// <summary>
		/// Saves the SSO provider session state.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		public void SaveSessionState(SAMLAssertion samlAssertion)
		{
			SSOSessionState ssoSessionState = new SSOSessionState();
			ssoSessionState.PartnerName = PartnerProviderConfiguration.Name;

			// Save the subject name identifier for single logout.
			if (samlAssertion.Subject != null && samlAssertion.Subject.NameID != null)
				ssoSessionState.NameID = samlAssertion.Subject.NameID;

			// Save the authentication session indexes for single logout.
			foreach (AuthnStatement authnStatement in samlAssertion.GetAuthenticationStatements())
			{
				if (!string.IsNullOrEmpty(authnStatement.SessionIndex) &&
					!ssoSessionState.SessionIndexes.ContainsKey(authnStatement.SessionIndex))
				{
					ssoSessionState.SessionIndexes.Add(authnStatement.SessionIndex, authnStatement.SessionIndex);
				}
			}

			ProviderSessionState.SSOSessions[ssoSessionState.PartnerName] = ssoSessionState;
		}

		/// <summary>
		/// Creates a SAML logout request.
		/// </summary>
		/// <param name="logoutReason">The logout reason.</param>
		/// <returns>The SAML logout request XML element.</returns>
		public XmlElement CreateLogoutRequest(string logoutReason)
		{
			// Find the SSO session state so as to obtain the subject and session.
			if (!ProviderSessionState.SSOSessions.ContainsKey(PartnerProviderConfiguration.Name))
				throw new SAMLProtocolException(string.Format(
					"There is no SSO session to partner {0} to logout.",
					PartnerProviderConfiguration.Name));

			SSOSessionState ssoSessionState = ProviderSessionState.SSOSessions[PartnerProviderConfiguration.Name];

			LogoutRequest logoutRequest = new LogoutRequest();
			logoutRequest.Destination = PartnerProviderConfiguration.SingleLogoutServiceUrl;
			logoutRequest.Issuer = new Issuer(LocalProviderConfiguration.Name, null, null, PartnerProviderConfiguration.IssuerFormat, null);
			logoutRequest.NotOnOrAfter = DateTime.UtcNow.Add(PartnerProviderConfiguration.LogoutRequestLifeTime);
			logoutRequest.Reason = logoutReason;

			// Include the name identifier.
			if (PartnerProviderConfiguration.EncryptLogoutNameID)
			{
				// Get the encryption certificate.
				X509Certificate2 x509Certificate = GetPartnerProviderEncryptionCertificates()[0];

				EncryptedID encryptedID  = new EncryptedID(ssoSessionState.NameID, x509Certificate,
					new EncryptionMethod(PartnerProviderConfiguration.KeyEncryptionMethod),
					new EncryptionMethod(PartnerProviderConfiguration.DataEncryptionMethod));
				logoutRequest.EncryptedID = encryptedID;
			}
			else
				logoutRequest.NameID = ssoSessionState.NameID;

			// Add the authentication session indexes.
			if (ssoSessionState.SessionIndexes != null)
			{
				foreach (string sessionIndex in ssoSessionState.SessionIndexes.Keys)
				{
					logoutRequest.SessionIndexes.Add(new SessionIndex(sessionIndex));
				}
			}

			// Notify the logout request has been created so as to permit applications to
			// customize the request.
			logoutRequest = SAMLObservable.OnLogoutRequestCreated(PartnerProviderConfiguration.Name, logoutRequest);

			// Save the pending response state.
			ProviderSessionState.PendingResponseState = new PendingResponseState(PendingAction.ReceiveLogoutResponse,
				PartnerProviderConfiguration.Name, null, logoutRequest.ID, null);

			XmlElement logoutRequestElement = logoutRequest.ToXml();

			if (PartnerProviderConfiguration.SingleLogoutServiceBinding != SAMLIdentifiers.Bindings.HTTPRedirect &&
				PartnerProviderConfiguration.SignLogoutRequest)
			{
				// Get the signing certificate.
				X509Certificate2 x509Certificate = GetLocalProviderSignatureCertificates()[0];
				SAMLMessageSignature.Generate(logoutRequestElement, CertificateHelper.GetPrivateKey(x509Certificate),
					x509Certificate, null, PartnerProviderConfiguration.DigestMethod, PartnerProviderConfiguration.SignatureMethod);
			}

			return logoutRequestElement;
		}

		/// <summary>
		/// Creates a SAML logout response.
		/// </summary>
		/// <param name="errorMessage">The error message or null if no error.</param>
		/// <returns>The SAML logout response XML element.</returns>
		public XmlElement CreateLogoutResponse(string errorMessage)
		{
			LogoutResponse logoutResponse = new LogoutResponse();

			// When running in a farm environment, the farm name, via the reverse proxy, may differ from the individual node name. The 
			// user may then login on one node and then be redirected to another on the farm for SLO. In this case, the message may 
			// contain an invalid destination URL. The SingleLogoutServiceResponseUrl property can be used to explicitly set the 
			// destination URL.

			if (string.IsNullOrEmpty(PartnerProviderConfiguration.SingleLogoutServiceResponseUrl))
				logoutResponse.Destination = PartnerProviderConfiguration.SingleLogoutServiceUrl;
			else
				logoutResponse.Destination = PartnerProviderConfiguration.SingleLogoutServiceResponseUrl;

			logoutResponse.Issuer = new Issuer(LocalProviderConfiguration.Name, null, null, PartnerProviderConfiguration.IssuerFormat, null);
			logoutResponse.InResponseTo = ProviderSessionState.PendingResponseState.InResponseTo;
			logoutResponse.Status = new Status(string.IsNullOrEmpty(errorMessage) ?
				SAMLIdentifiers.StatusCodes.Success : SAMLIdentifiers.StatusCodes.Responder, errorMessage);

			// Notify the logout response has been created so as to permit applications to customize the response.
			logoutResponse = SAMLObservable.OnLogoutResponseCreated(PartnerProviderConfiguration.Name, logoutResponse);
			XmlElement logoutResponseElement = logoutResponse.ToXml();

			if (PartnerProviderConfiguration.SignLogoutResponse &&
				PartnerProviderConfiguration.SingleLogoutServiceBinding != SAMLIdentifiers.Bindings.HTTPRedirect)
			{
				// Get the signing certificate.
				X509Certificate2 x509Certificate = GetLocalProviderSignatureCertificates()[0];
				SAMLMessageSignature.Generate(logoutResponseElement, CertificateHelper.GetPrivateKey(x509Certificate),
					x509Certificate, null, PartnerProviderConfiguration.DigestMethod, PartnerProviderConfiguration.SignatureMethod);
			}

			return logoutResponseElement;
		}

		/// <summary>
		/// Sends the logout request to the partner provider.
		/// </summary>
		/// <param name="httpResponse">
		/// The HTTP response.
		/// </param>
		/// <param name="logoutRequestElement">
		/// The logout request XML element.
		/// </param>
		/// <param name="relayState">
		/// The optional relay state.
		/// </param>
		public void SendLogoutRequest(HttpResponseBase httpResponse, XmlElement logoutRequestElement,
			string relayState)
		{
			string singleLogoutServiceUrl = PartnerProviderConfiguration.SingleLogoutServiceUrl;

			if (string.IsNullOrEmpty(singleLogoutServiceUrl))
				throw new SAMLConfigurationException(string.Format(
					"A logout URL has not been configured for partner provider {0}.",
					PartnerProviderConfiguration.Name));

			switch (PartnerProviderConfiguration.SingleLogoutServiceBinding)
			{
				case SAMLIdentifiers.Bindings.HTTPRedirect:
				{
					// Check if we're signing the message (not required when using HTTP redirect binding).
					AsymmetricAlgorithm signingKey = null;

					if (PartnerProviderConfiguration.SignLogoutRequest)
						signingKey = CertificateHelper.GetPrivateKey(GetLocalProviderSignatureCertificates()[0]);

					HTTPRedirectBinding.SendRequest(httpResponse, singleLogoutServiceUrl, logoutRequestElement,
						relayState, signingKey, PartnerProviderConfiguration.SignatureMethod);
					break;
				}

				case SAMLIdentifiers.Bindings.HTTPPost:
				{
					HTTPPostBinding.SendRequest(httpResponse, singleLogoutServiceUrl, logoutRequestElement, relayState);
					break;
				}

				default:
					throw new SAMLConfigurationException(string.Format(
						"The logout binding type {0} is invalid.",
						PartnerProviderConfiguration.SingleLogoutServiceBinding));
			}

			// Notify that the SAML message has been sent.
			SAMLObservable.OnSAMLMessageSent(PartnerProviderConfiguration.Name, logoutRequestElement, relayState, singleLogoutServiceUrl);
		}

		/// <summary>
		/// Sends the logout response to the partner provider.
		/// </summary>
		/// <param name="httpResponse">
		/// The HTTP response.
		/// </param>
		/// <param name="logoutResponseElement">
		/// The logout response XML element.
		/// </param>
		/// <param name="relayState">
		/// The optional relay state.
		/// </param>
		public void SendLogoutResponse(HttpResponseBase httpResponse, XmlElement logoutResponseElement,
			string relayState)
		{
			string singleLogoutServiceUrl = null;

			// When running in a farm environment, the farm name, via the reverse proxy, may differ from the individual node name. The 
			// user may then login on one node and then be redirected to another on the farm for SLO. In this case, the message may 
			// contain an invalid destination URL. The SingleLogoutServiceResponseUrl property can be used to explicitly set the 
			// destination URL.

			if (string.IsNullOrEmpty(PartnerProviderConfiguration.SingleLogoutServiceResponseUrl))
				singleLogoutServiceUrl = PartnerProviderConfiguration.SingleLogoutServiceUrl;
			else
				singleLogoutServiceUrl = PartnerProviderConfiguration.SingleLogoutServiceResponseUrl;

			if (string.IsNullOrEmpty(singleLogoutServiceUrl))
				throw new SAMLConfigurationException(string.Format(
					"A logout URL has not been configured for partner provider {0}.",
					PartnerProviderConfiguration.Name));

			switch (PartnerProviderConfiguration.SingleLogoutServiceBinding)
			{
				case SAMLIdentifiers.Bindings.HTTPRedirect:
				{
					// Check if we're signing the message (not required when using HTTP redirect binding).
					AsymmetricAlgorithm signingKey = null;

					if (PartnerProviderConfiguration.SignLogoutResponse)
						signingKey = CertificateHelper.GetPrivateKey(GetLocalProviderSignatureCertificates()[0]);

					HTTPRedirectBinding.SendResponse(httpResponse, singleLogoutServiceUrl, logoutResponseElement, 
						relayState, signingKey, PartnerProviderConfiguration.SignatureMethod);
					break;
				}

				case SAMLIdentifiers.Bindings.HTTPPost:
				{
					HTTPPostBinding.SendResponse(httpResponse, singleLogoutServiceUrl, logoutResponseElement, relayState);
					break;
				}

				default:
					throw new SAMLConfigurationException(string.Format(
						"The logout binding type {0} is invalid.",
						PartnerProviderConfiguration.SingleLogoutServiceBinding));
			}

			// Notify that the SAML message has been sent.
			SAMLObservable.OnSAMLMessageSent(PartnerProviderConfiguration.Name, logoutResponseElement, relayState, singleLogoutServiceUrl);
		}

		/// <summary>
		/// Verifies the logout request signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="logoutRequestElement">The logout request XML element.</param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void VerifyLogoutRequestSignature(HttpRequestBase httpRequest, XmlElement logoutRequestElement,
			string signatureAlgorithm, string signature)
		{
			if (!PartnerProviderConfiguration.WantLogoutRequestSigned)
				return;

			Diagnostics.Verbose("Verifying the logout request signature.");

			if (string.IsNullOrEmpty(signature))
			{
				// The partner doesn't use HTTP Redirect binding so check the message content.
				if (!SAMLMessageSignature.IsSigned(logoutRequestElement))
					throw new SAMLSignatureException("The logout request isn't signed.");
			}

			if (string.IsNullOrEmpty(signatureAlgorithm))
				CheckDigestAndSignatureMethods(logoutRequestElement);
			else
				CheckSignatureMethod(signatureAlgorithm);

			IList<X509Certificate2> x509Certificates = null;
			
			if (!string.IsNullOrEmpty(signature) || !PartnerProviderConfiguration.UseEmbeddedCertificate)
				x509Certificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			bool verified = false;

			if (string.IsNullOrEmpty(signature))
				verified = VerifySAMLMessageSignature(logoutRequestElement, x509Certificates);
			else
				verified = VerifyHTTPBindingRequestSignature(httpRequest.RawUrl, signatureAlgorithm, signature, x509Certificates);

			if (!verified)
				throw new SAMLSignatureException("The logout request signature failed to verify.");

			Diagnostics.Verbose("The logout request signature verified.");
		}

		/// <summary>
		/// Verifies the logout response signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="logoutResponseElement">The logout response XML element.</param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void VerifyLogoutResponseSignature(HttpRequestBase httpRequest, XmlElement logoutResponseElement,
			string signatureAlgorithm, string signature)
		{
			if (!PartnerProviderConfiguration.WantLogoutResponseSigned)
				return;

			Diagnostics.Verbose("Verifying the logout response signature.");

			if (string.IsNullOrEmpty(signature))
			{
				// The partner doesn't use HTTP Redirect binding so check the message content.
				if (!SAMLMessageSignature.IsSigned(logoutResponseElement))
					throw new SAMLSignatureException("The logout response isn't signed.");
			}

			if (string.IsNullOrEmpty(signatureAlgorithm))
				CheckDigestAndSignatureMethods(logoutResponseElement);
			else
				CheckSignatureMethod(signatureAlgorithm);

			IList<X509Certificate2> x509Certificates = null;

			if (!string.IsNullOrEmpty(signature) || !PartnerProviderConfiguration.UseEmbeddedCertificate)
				x509Certificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			bool verified = false;

			if (string.IsNullOrEmpty(signature))
				verified = VerifySAMLMessageSignature(logoutResponseElement, x509Certificates);
			else
				verified = VerifyHTTPBindingResponseSignature(httpRequest.RawUrl, signatureAlgorithm,
					signature, x509Certificates);

			if (!verified)
				throw new SAMLSignatureException("The logout response signature failed to verify.");

			Diagnostics.Verbose("The logout response signature verified.");
		}

		/// <summary>
		/// Processes the logout request.
		/// </summary>
		/// <param name="httpRequest">
		/// The HTTP request.
		/// </param>
		/// <param name="logoutRequestElement">
		/// The logout request XML element.
		/// </param>
		/// <param name="logoutReason">The logout reason.</param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void ProcessLogoutRequest(HttpRequestBase httpRequest, XmlElement logoutRequestElement, 
			string signatureAlgorithm, string signature, out string logoutReason)
		{
			VerifyLogoutRequestSignature(httpRequest, logoutRequestElement, signatureAlgorithm, signature);

			LogoutRequest logoutRequest = new LogoutRequest(logoutRequestElement);

			SAMLObservable.OnLogoutRequestReceived(PartnerProviderConfiguration.Name, logoutRequest);

			// Find the SSO session state so as to obtain the subject.
			if (!ProviderSessionState.SSOSessions.ContainsKey(PartnerProviderConfiguration.Name))
				Diagnostics.Verbose("There is no SSO session to partner {0} to logout.", PartnerProviderConfiguration.Name);

			// Save the state and return the logout reason to the caller.
			ProviderSessionState.PendingResponseState.InResponseTo = logoutRequest.ID;
			logoutReason = logoutRequest.Reason;
		}

		/// <summary>
		/// Processes the logout response.
		/// </summary>
		/// <param name="httpRequest">
		/// The HTTP request.
		/// </param>
		/// <param name="logoutResponseElement">
		/// The logout response XML element.
		/// </param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void ProcessLogoutResponse(HttpRequestBase httpRequest, XmlElement logoutResponseElement,
			string signatureAlgorithm, string signature)
		{
			// Check the signature.
			VerifyLogoutResponseSignature(httpRequest, logoutResponseElement, signatureAlgorithm, signature);

			LogoutResponse logoutResponse = new LogoutResponse(logoutResponseElement);

			SAMLObservable.OnLogoutResponseReceived(PartnerProviderConfiguration.Name, logoutResponse);

			// Check for a pending single logout (SLO) request.
			if (ProviderSessionState.PendingResponseState == null ||
				ProviderSessionState.PendingResponseState.Action != PendingAction.ReceiveLogoutResponse)
			{
				string reason = "A logout response was unexpectedly received.";
				
				if (PartnerProviderConfiguration.DisablePendingLogoutCheck)
					Diagnostics.Verbose(reason);
				else
					throw new SAMLProtocolException(reason);
			}
			else
				CheckPendingResponseState(logoutResponse.InResponseTo);

			CheckLogoutResponseStatus(logoutResponse);
		}

		/// <summary>
		/// Sends the logout request to the partner provider.
		/// </summary>
		/// <param name="httpResponse">
		/// The HTTP response.
		/// </param>
		/// <param name="logoutRequestElement">
		/// The logout request XML element.
		/// </param>
		/// <param name="relayState">
		/// The optional relay state.
		/// </param>
		public void SendLogoutRequest(HttpResponse httpResponse, XmlElement logoutRequestElement,
			string relayState)
		{
			string singleLogoutServiceUrl = PartnerProviderConfiguration.SingleLogoutServiceUrl;

			if (string.IsNullOrEmpty(singleLogoutServiceUrl))
				throw new SAMLConfigurationException(string.Format(
					"A logout URL has not been configured for partner provider {0}.",
					PartnerProviderConfiguration.Name));

			switch (PartnerProviderConfiguration.SingleLogoutServiceBinding)
			{
				case SAMLIdentifiers.Bindings.HTTPRedirect:
				{
					// Check if we're signing the message (not required when using HTTP redirect binding).
					AsymmetricAlgorithm signingKey = null;

					if (PartnerProviderConfiguration.SignLogoutRequest)
						signingKey = CertificateHelper.GetPrivateKey(GetLocalProviderSignatureCertificates()[0]);

					HTTPRedirectBinding.SendRequest(httpResponse, singleLogoutServiceUrl, logoutRequestElement,
						relayState, signingKey, PartnerProviderConfiguration.SignatureMethod);
					break;
				}

				case SAMLIdentifiers.Bindings.HTTPPost:
				{
					HTTPPostBinding.SendRequest(httpResponse, singleLogoutServiceUrl, logoutRequestElement, relayState);
					break;
				}

				default:
					throw new SAMLConfigurationException(string.Format(
						"The logout binding type {0} is invalid.",
						PartnerProviderConfiguration.SingleLogoutServiceBinding));
			}

			// Notify that the SAML message has been sent.
			SAMLObservable.OnSAMLMessageSent(PartnerProviderConfiguration.Name, logoutRequestElement, relayState, singleLogoutServiceUrl);
		}

		/// <summary>
		/// Sends the logout response to the partner provider.
		/// </summary>
		/// <param name="httpResponse">
		/// The HTTP response.
		/// </param>
		/// <param name="logoutResponseElement">
		/// The logout response XML element.
		/// </param>
		/// <param name="relayState">
		/// The optional relay state.
		/// </param>
		public void SendLogoutResponse(HttpResponse httpResponse, XmlElement logoutResponseElement,
			string relayState)
		{
			string singleLogoutServiceUrl = null;

			// When running in a farm environment, the farm name, via the reverse proxy, may differ from the individual node name. The 
			// user may then login on one node and then be redirected to another on the farm for SLO. In this case, the message may 
			// contain an invalid destination URL. The SingleLogoutServiceResponseUrl property can be used to explicitly set the 
			// destination URL.

			if (string.IsNullOrEmpty(PartnerProviderConfiguration.SingleLogoutServiceResponseUrl))
				singleLogoutServiceUrl = PartnerProviderConfiguration.SingleLogoutServiceUrl;
			else
				singleLogoutServiceUrl = PartnerProviderConfiguration.SingleLogoutServiceResponseUrl;

			if (string.IsNullOrEmpty(singleLogoutServiceUrl))
				throw new SAMLConfigurationException(string.Format(
					"A logout URL has not been configured for partner provider {0}.",
					PartnerProviderConfiguration.Name));

			switch (PartnerProviderConfiguration.SingleLogoutServiceBinding)
			{
				case SAMLIdentifiers.Bindings.HTTPRedirect:
				{
					// Check if we're signing the message (not required when using HTTP redirect binding).
					AsymmetricAlgorithm signingKey = null;

					if (PartnerProviderConfiguration.SignLogoutResponse)
						signingKey = CertificateHelper.GetPrivateKey(GetLocalProviderSignatureCertificates()[0]);

					HTTPRedirectBinding.SendResponse(httpResponse, singleLogoutServiceUrl, logoutResponseElement,
						relayState, signingKey, PartnerProviderConfiguration.SignatureMethod);
					break;
				}

				case SAMLIdentifiers.Bindings.HTTPPost:
				{
					HTTPPostBinding.SendResponse(httpResponse, singleLogoutServiceUrl, logoutResponseElement, relayState);
					break;
				}

				default:
					throw new SAMLConfigurationException(string.Format(
						"The logout binding type {0} is invalid.",
						PartnerProviderConfiguration.SingleLogoutServiceBinding));
			}

			// Notify that the SAML message has been sent.
			SAMLObservable.OnSAMLMessageSent(PartnerProviderConfiguration.Name, logoutResponseElement, relayState, singleLogoutServiceUrl);
		}

		/// <summary>
		/// Verifies the logout request signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="logoutRequestElement">The logout request XML element.</param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void VerifyLogoutRequestSignature(HttpRequest httpRequest, XmlElement logoutRequestElement,
			string signatureAlgorithm, string signature)
		{
			if (!PartnerProviderConfiguration.WantLogoutRequestSigned)
				return;

			Diagnostics.Verbose("Verifying the logout request signature.");

			if (string.IsNullOrEmpty(signature))
			{
				// The partner doesn't use HTTP Redirect binding so check the message content.
				if (!SAMLMessageSignature.IsSigned(logoutRequestElement))
					throw new SAMLSignatureException("The logout request isn't signed.");
			}

			if (string.IsNullOrEmpty(signatureAlgorithm))
				CheckDigestAndSignatureMethods(logoutRequestElement);
			else
				CheckSignatureMethod(signatureAlgorithm);

			IList<X509Certificate2> x509Certificates = null;

			if (!string.IsNullOrEmpty(signature) || !PartnerProviderConfiguration.UseEmbeddedCertificate)
				x509Certificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			bool verified = false;

			if (string.IsNullOrEmpty(signature))
				verified = VerifySAMLMessageSignature(logoutRequestElement, x509Certificates);
			else
				verified = VerifyHTTPBindingRequestSignature(httpRequest.RawUrl, signatureAlgorithm, signature, x509Certificates);

			if (!verified)
				throw new SAMLSignatureException("The logout request signature failed to verify.");

			Diagnostics.Verbose("The logout request signature verified.");
		}

		/// <summary>
		/// Verifies the logout response signature.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="logoutResponseElement">The logout response XML element.</param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void VerifyLogoutResponseSignature(HttpRequest httpRequest, XmlElement logoutResponseElement,
			string signatureAlgorithm, string signature)
		{
			if (!PartnerProviderConfiguration.WantLogoutResponseSigned)
				return;

			Diagnostics.Verbose("Verifying the logout response signature.");

			if (string.IsNullOrEmpty(signature))
			{
				// The partner doesn't use HTTP Redirect binding so check the message content.
				if (!SAMLMessageSignature.IsSigned(logoutResponseElement))
					throw new SAMLSignatureException("The logout response isn't signed.");
			}

			if (string.IsNullOrEmpty(signatureAlgorithm))
				CheckDigestAndSignatureMethods(logoutResponseElement);
			else
				CheckSignatureMethod(signatureAlgorithm);

			IList<X509Certificate2> x509Certificates = null;

			if (!string.IsNullOrEmpty(signature) || !PartnerProviderConfiguration.UseEmbeddedCertificate)
				x509Certificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			bool verified = false;

			if (string.IsNullOrEmpty(signature))
				verified = VerifySAMLMessageSignature(logoutResponseElement, x509Certificates);
			else
				verified = VerifyHTTPBindingResponseSignature(httpRequest.RawUrl, signatureAlgorithm,
					signature, x509Certificates);

			if (!verified)
				throw new SAMLSignatureException("The logout response signature failed to verify.");

			Diagnostics.Verbose("The logout response signature verified.");
		}

		/// <summary>
		/// Processes the logout request.
		/// </summary>
		/// <param name="httpRequest">
		/// The HTTP request.
		/// </param>
		/// <param name="logoutRequestElement">
		/// The logout request XML element.
		/// </param>
		/// <param name="logoutReason">The logout reason.</param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void ProcessLogoutRequest(HttpRequest httpRequest, XmlElement logoutRequestElement, 
			string signatureAlgorithm, string signature, out string logoutReason)
		{
			VerifyLogoutRequestSignature(httpRequest, logoutRequestElement, signatureAlgorithm, signature);

			LogoutRequest logoutRequest = new LogoutRequest(logoutRequestElement);

			SAMLObservable.OnLogoutRequestReceived(PartnerProviderConfiguration.Name, logoutRequest);

			// Find the SSO session state so as to obtain the subject.
			if (!ProviderSessionState.SSOSessions.ContainsKey(PartnerProviderConfiguration.Name))
				Diagnostics.Verbose("There is no SSO session to partner {0} to logout.", PartnerProviderConfiguration.Name);

			// Save the state and return the logout reason to the caller.
			ProviderSessionState.PendingResponseState.InResponseTo = logoutRequest.ID;
			logoutReason = logoutRequest.Reason;
		}

		/// <summary>
		/// Processes the logout response.
		/// </summary>
		/// <param name="httpRequest">
		/// The HTTP request.
		/// </param>
		/// <param name="logoutResponseElement">
		/// The logout response XML element.
		/// </param>
		/// <param name="signatureAlgorithm">The signature algorithm if signing with the HTTP redirect binding.</param>
		/// <param name="signature">The signature if signing with the HTTP redirect binding.</param>
		public void ProcessLogoutResponse(HttpRequest httpRequest, XmlElement logoutResponseElement,
			string signatureAlgorithm, string signature)
		{
			// Check the signature.
			VerifyLogoutResponseSignature(httpRequest, logoutResponseElement, signatureAlgorithm, signature);

			LogoutResponse logoutResponse = new LogoutResponse(logoutResponseElement);

			SAMLObservable.OnLogoutResponseReceived(PartnerProviderConfiguration.Name, logoutResponse);

			// Check for a pending single logout (SLO) request.
			if (ProviderSessionState.PendingResponseState == null ||
				ProviderSessionState.PendingResponseState.Action != PendingAction.ReceiveLogoutResponse)
			{
				string reason = "A logout response was unexpectedly received.";
				
				if (PartnerProviderConfiguration.DisablePendingLogoutCheck)
					Diagnostics.Verbose(reason);
				else
					throw new SAMLProtocolException(reason);
			}
			else
				CheckPendingResponseState(logoutResponse.InResponseTo);

			CheckLogoutResponseStatus(logoutResponse);
		}
	}
}
