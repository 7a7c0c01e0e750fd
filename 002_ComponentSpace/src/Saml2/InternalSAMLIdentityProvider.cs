#region Using directives

using System;
using System.Collections.Generic;
using System.Security.Cryptography.Xml;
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
	/// This class encapsulates the capabilities of a SAML 2.0 identity provider.
	/// The following SAML profiles are supported:
	///
	/// - Web Browser SSO profile
	///     - Identity-provider-initiated
	///         - POST binding
	///     - Service-provider-initiated
	///         - POST binding
	///         - Redirect binding
	///         - SOAP binding
	/// - Single logout profile
	///     - Identity-provider-initiated
	///         - POST binding
	///         - Redirect binding
	///         - SOAP binding
	///     - Service-provider-initiated
	///         - POST binding
	///         - Redirect binding
	///         - SOAP binding
	/// </summary>
	class InternalSAMLIdentityProvider : AbstractSAMLProvider
	{
		#region InternalSAMLIdentityProvider Members

		LocalIdentityProviderConfiguration localIdentityProviderConfiguration;
		PartnerServiceProviderConfiguration partnerServiceProviderConfiguration;
		IdentityProviderSession identityProviderSession;

		static PartnerServiceProviderConfiguration GetPartnerServiceProviderConfiguration(string partnerName)
		{
			return SAMLController.ConfigurationResolver.GetPartnerServiceProviderConfiguration(SAMLController.ConfigurationName, partnerName);
		}

		static void ReceiveAuthnRequest(HttpRequestBase httpRequest, out XmlElement authnRequestElement, out string relayState,
			out string signatureAlgorithm, out string signature, out string binding)
		{
			signatureAlgorithm = null;
			signature = null;
			binding = null;

			if (httpRequest.RequestType == "GET")
			{
				HTTPRedirectBinding.ReceiveRequest(httpRequest, out authnRequestElement, out relayState,
					out signatureAlgorithm, out signature);
			}
			else
			{
				if (IsSoap(PeekToEnd(httpRequest.InputStream)))
				{
					authnRequestElement = SOAPBinding.ReceiveRequest(httpRequest);
					relayState = null;
					binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
				}
				else
				{
					HTTPPostBinding.ReceiveRequest(httpRequest, out authnRequestElement, out relayState);
				}
			}

			// Notify observers of the arrival of the authn request.
			SAMLObservable.OnSAMLMessageReceived(GetIssuerName(authnRequestElement), authnRequestElement, relayState);
		}

		static void ReceiveAuthnRequest(HttpRequest httpRequest, out XmlElement authnRequestElement, out string relayState,
			out string signatureAlgorithm, out string signature, out string binding)
		{
			signatureAlgorithm = null;
			signature = null;
			binding = null;
			
			if (httpRequest.RequestType == "GET")
			{
				HTTPRedirectBinding.ReceiveRequest(httpRequest, out authnRequestElement, out relayState,
					out signatureAlgorithm, out signature);
			}
			else
			{
				if (IsSoap(PeekToEnd(httpRequest.InputStream)))
				{
					authnRequestElement = SOAPBinding.ReceiveRequest(httpRequest);
					relayState = null;
					binding = "urn:oasis:names:tc:SAML:2.0:bindings:SOAP";
				}
				else
				{
					HTTPPostBinding.ReceiveRequest(httpRequest, out authnRequestElement, out relayState);
				}
			}

			// Notify observers of the arrival of the authn request.
			SAMLObservable.OnSAMLMessageReceived(GetIssuerName(authnRequestElement), authnRequestElement, relayState);
		}

		static void ValidateAuthnRequest(XmlElement authnRequestElement)
		{
			if (!AuthnRequest.IsValid(authnRequestElement))
				throw new SAMLProtocolException(string.Format("A SAML authn request was expected. Instead {0} was received.", authnRequestElement.Name));

			ValidateXml(authnRequestElement);
		}

		static object GetAttributeValue(string attributeValue)
		{
			if (attributeValue == null)
				return null;

			// Check if we should return an XML attribute value.
			if (attributeValue.StartsWith("<"))
			{
				try
				{
					return Xml.LoadDocument(attributeValue).DocumentElement;
				}
				catch (Exception)
				{
				}
			}

			return attributeValue;
		}

		static bool IsXmlAttribute(SAMLAttribute attribute)
		{
			foreach (AttributeValue attributeValue in attribute.Values)
			{
				if (attributeValue.Data != null && attributeValue.Data is XmlElement)
					return true;
			}

			return false;
		}

		public static SAMLAttribute[] CreateAttributes(IDictionary<string, string> attributes)
		{
			if (attributes == null || attributes.Count == 0)
				return null;

			List<SAMLAttribute> samlAttributes = new List<SAMLAttribute>();

			foreach (string attributeName in attributes.Keys)
			{
				object attributeValue = GetAttributeValue(attributes[attributeName]);

				string attributeValueType = null;

				// Check if we should serialize as an XML attribute value.
				if (attributeValue is XmlElement)
				{
					// Ensure an attribute value serializer is registered.
					if (!AttributeType.IsAttributeValueSerializerRegistered(attributeName, null))
						AttributeType.RegisterAttributeValueSerializer(attributeName, null, new XmlAttributeValueSerializer());
				}
				else
				{
					attributeValueType = XmlSchema.GetQualifiedSimpleType("string");
				}

				SAMLAttribute samlAttribute = new SAMLAttribute(attributeName, null, null, attributeValueType, attributeValue);
				samlAttributes.Add(samlAttribute);
			}

			return samlAttributes.ToArray();
		}

		void LoadIdentityProviderSession()
		{
			identityProviderSession = null;

			if (SAMLController.SSOSessionStore != null)
				identityProviderSession = (IdentityProviderSession)SAMLController.SSOSessionStore.Load(typeof(IdentityProviderSession));

			if (identityProviderSession == null)
				identityProviderSession = new IdentityProviderSession();
		}

		void SaveIdentityProviderSession()
		{
			if (identityProviderSession == null)
				return;

			ISSOSessionStore sessionStore = SAMLController.SSOSessionStore;

			if (sessionStore == null)
				return;

			sessionStore.Save(identityProviderSession);
		}

		void LogIdentityProviderSession()
		{
			if (!Diagnostics.VerboseEnabled)
				return;

			ISSOSessionStore sessionStore = SAMLController.SSOSessionStore;

			string id = null;

			if (sessionStore != null)
				id = sessionStore.SessionID;

			identityProviderSession.Log(id);
		}

		bool IsPartnerServiceProviderToLogout()
		{
			foreach (SSOSessionState sessionState in identityProviderSession.SSOSessions.Values)
			{
				PartnerServiceProviderConfiguration partnerSPConfig = GetPartnerServiceProviderConfiguration(sessionState.PartnerName);

				// Check if the partner service provider has outbound logout enabled and has an SLO service URL configured.
				if (!partnerSPConfig.DisableOutboundLogout && !string.IsNullOrEmpty(partnerSPConfig.SingleLogoutServiceUrl))
					return true;
			}

			return false;
		}

		string GetPartnerServiceProviderToLogout()
		{
			string partnerServiceProvider = null;

			foreach (SSOSessionState sessionState in identityProviderSession.SSOSessions.Values)
			{
				PartnerServiceProviderConfiguration partnerSPConfig = GetPartnerServiceProviderConfiguration(sessionState.PartnerName);

				// Check if the partner service provider has outbound logout enabled and has an SLO service URL configured.
				if (!partnerSPConfig.DisableOutboundLogout && !string.IsNullOrEmpty(partnerSPConfig.SingleLogoutServiceUrl))
				{
					partnerServiceProvider = sessionState.PartnerName;
					break;
				}
			}

			return partnerServiceProvider;
		}

		void SendLogoutRequestToNextServiceProvider(HttpResponseBase httpResponse, string relayState)
		{
			string partnerServiceProvider = GetPartnerServiceProviderToLogout();
			Diagnostics.Verbose("Sending an SLO request to the partner service provider {0}.", partnerServiceProvider);
			
			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerServiceProvider);

			XmlElement logoutRequestElement = CreateLogoutRequest(identityProviderSession.LogoutReason);
			SendLogoutRequest(httpResponse, logoutRequestElement, relayState);

			identityProviderSession.SSOSessions.Remove(partnerServiceProviderConfiguration.Name);
		}

		void SendLogoutRequestToNextServiceProvider(HttpResponse httpResponse, string relayState)
		{
			string partnerServiceProvider = GetPartnerServiceProviderToLogout();
			Diagnostics.Verbose("Sending an SLO request to the partner service provider {0}.", partnerServiceProvider);
		
			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerServiceProvider);

			XmlElement logoutRequestElement = CreateLogoutRequest(identityProviderSession.LogoutReason);
			SendLogoutRequest(httpResponse, logoutRequestElement, relayState);

			identityProviderSession.SSOSessions.Remove(partnerServiceProviderConfiguration.Name);
		}

		void SendLogoutResponseToInitiatingServiceProvider(HttpResponseBase httpResponse)
		{
			// SLO response should be sent to the initiating service provider.
			identityProviderSession.PendingResponseState = identityProviderSession.SLOPendingResponseState;
			identityProviderSession.SLOPendingResponseState = null;

			Diagnostics.Verbose("Sending an SLO response to the initiating partner service provider {0}.", identityProviderSession.PendingResponseState.PartnerName);

			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(identityProviderSession.PendingResponseState.PartnerName);

			XmlElement logoutResponseElement = CreateLogoutResponse(null);

			string relayState = identityProviderSession.PendingResponseState.RelayState;

			SendLogoutResponse(httpResponse, logoutResponseElement, relayState);
		}

		void SendLogoutResponseToInitiatingServiceProvider(HttpResponse httpResponse)
		{
			// SLO response should be sent to the initiating service provider.
			identityProviderSession.PendingResponseState = identityProviderSession.SLOPendingResponseState;
			identityProviderSession.SLOPendingResponseState = null;

			Diagnostics.Verbose("Sending an SLO response to the initiating partner service provider {0}.", identityProviderSession.PendingResponseState.PartnerName);

			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(identityProviderSession.PendingResponseState.PartnerName);

			XmlElement logoutResponseElement = CreateLogoutResponse(null);

			string relayState = identityProviderSession.PendingResponseState.RelayState;

			SendLogoutResponse(httpResponse, logoutResponseElement, relayState);
		}

		void SendSSO(HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string authnContext, Status status, string assertionConsumerServiceUrl)
		{
			Diagnostics.Verbose("Sending an SSO response to a partner service provider.");
			LogIdentityProviderSession();
			
			try
			{
				// Check if there is a pending SSO response.
				if (identityProviderSession.PendingResponseState == null || identityProviderSession.PendingResponseState.Action != PendingAction.SendSamlResponse)
					throw new SAMLProtocolException("There is no pending service provider authentication request.");

				// Retrieve the configuration for the partner service provider.
				partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(identityProviderSession.PendingResponseState.PartnerName);
				
				XmlElement samlResponseElement = CreateSAMLResponse(userName, attributes, authnContext, status, assertionConsumerServiceUrl);
				
				SendSAMLResponse(httpResponse, samlResponseElement, identityProviderSession.PendingResponseState.RelayState,
					identityProviderSession.PendingResponseState.Binding, assertionConsumerServiceUrl);
			}
			finally
			{
				identityProviderSession.PendingResponseState = null;
				identityProviderSession.AssertionConsumerServiceURL = null;
			}

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SSO response has been successfully sent to the partner service provider {0}.", partnerServiceProviderConfiguration.Name);
		}

		void SendSSO(HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string authnContext, Status status, string assertionConsumerServiceUrl)
		{
			Diagnostics.Verbose("Sending an SSO response to a partner service provider.");
			LogIdentityProviderSession();
			
			try
			{
				// Check if there is a pending SSO response.
				if (identityProviderSession.PendingResponseState == null || identityProviderSession.PendingResponseState.Action != PendingAction.SendSamlResponse)
					throw new SAMLProtocolException("There is no pending service provider authentication request.");

				// Retrieve the configuration for the partner service provider.
				partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(identityProviderSession.PendingResponseState.PartnerName);
				
				XmlElement samlResponseElement = CreateSAMLResponse(userName, attributes, authnContext, status, assertionConsumerServiceUrl);
				
				SendSAMLResponse(httpResponse, samlResponseElement, identityProviderSession.PendingResponseState.RelayState,
					identityProviderSession.PendingResponseState.Binding, assertionConsumerServiceUrl);
			}
			finally
			{
				identityProviderSession.PendingResponseState = null;
				identityProviderSession.AssertionConsumerServiceURL = null;
			}

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SSO response has been successfully sent to the partner service provider {0}.", partnerServiceProviderConfiguration.Name);
		}

		string GetAssertionConsumerServiceUrl(string assertionConsumerServiceUrl)
		{
			// Decide which assertion consumer service URL to use.
			// 1. Use indicated URL, if any.
			// 2. Use URL from authn request, if any.
			// 3. Use URL from partner service provider configuration, if any.

			if (!string.IsNullOrEmpty(assertionConsumerServiceUrl))
				return assertionConsumerServiceUrl;

			if (!string.IsNullOrEmpty(identityProviderSession.AssertionConsumerServiceURL))
				return identityProviderSession.AssertionConsumerServiceURL;

			if (!string.IsNullOrEmpty(partnerServiceProviderConfiguration.AssertionConsumerServiceUrl))
				return partnerServiceProviderConfiguration.AssertionConsumerServiceUrl;

			throw new SAMLConfigurationException("An assertion consumer service URL must be configured for the partner service provider.");
		}

		void VerifyAuthnRequestSignature(HttpRequestBase httpRequest, XmlElement authnRequestElement, string signatureAlgorithm, string signature)
		{
			if (!partnerServiceProviderConfiguration.WantAuthnRequestSigned)
				return;

			Diagnostics.Verbose("Verifying the authn request signature.");

			if (string.IsNullOrEmpty(signature) && !SAMLMessageSignature.IsSigned(authnRequestElement))
				throw new SAMLSignatureException("The authn request isn't signed.");

			if (string.IsNullOrEmpty(signatureAlgorithm))
				CheckDigestAndSignatureMethods(authnRequestElement);
			else
				CheckSignatureMethod(signatureAlgorithm);

			IList<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = null;

			if (!string.IsNullOrEmpty(signature) || !partnerServiceProviderConfiguration.UseEmbeddedCertificate)
				certificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			bool verified = false;

			if (string.IsNullOrEmpty(signature))
				verified = VerifySAMLMessageSignature(authnRequestElement, certificates);
			else
				verified = VerifyHTTPBindingRequestSignature(httpRequest.RawUrl, signatureAlgorithm, signature, certificates);

			if (!verified)
				throw new SAMLSignatureException("The authn request signature failed to verify.");

			Diagnostics.Verbose("The authn request signature verified.");
		}

		void VerifyAuthnRequestSignature(HttpRequest httpRequest, XmlElement authnRequestElement, string signatureAlgorithm, string signature)
		{
			if (!partnerServiceProviderConfiguration.WantAuthnRequestSigned)
				return;

			Diagnostics.Verbose("Verifying the authn request signature.");

			if (string.IsNullOrEmpty(signature) && !SAMLMessageSignature.IsSigned(authnRequestElement))
				throw new SAMLSignatureException("The authn request isn't signed.");

			if (string.IsNullOrEmpty(signatureAlgorithm))
				CheckDigestAndSignatureMethods(authnRequestElement);
			else
				CheckSignatureMethod(signatureAlgorithm);

			IList<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = null;

			if (!string.IsNullOrEmpty(signature) || !partnerServiceProviderConfiguration.UseEmbeddedCertificate)
				certificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			bool verified = false;

			if (string.IsNullOrEmpty(signature))
				verified = VerifySAMLMessageSignature(authnRequestElement, certificates);
			else
				verified = VerifyHTTPBindingRequestSignature(httpRequest.RawUrl, signatureAlgorithm, signature, certificates);

			if (!verified)
				throw new SAMLSignatureException("The authn request signature failed to verify.");

			Diagnostics.Verbose("The authn request signature verified.");
		}

		static void AddTrustedIdentityProviders(AuthnRequest authnRequest, SSOOptions ssoOptions)
		{
			if (authnRequest.Scoping != null && authnRequest.Scoping.IDPList != null)
			{
				foreach (IDPEntry idpEntry in authnRequest.Scoping.IDPList.IDPEntries)
				{
					SSOOptions.TrustedIdentityProvider trustedIdentityProvider = new SSOOptions.TrustedIdentityProvider();

					trustedIdentityProvider.ProviderID = idpEntry.ProviderID;
					trustedIdentityProvider.Name = idpEntry.Name;

					ssoOptions.TrustedIdentityProviders.Add(trustedIdentityProvider);
				}
			}
		}

		void ProcessAuthnRequest(HttpRequestBase httpRequest, XmlElement authnRequestElement, string signatureAlgorithm, string signature, out SSOOptions ssoOptions)
		{
			VerifyAuthnRequestSignature(httpRequest, authnRequestElement, signatureAlgorithm, signature);

			AuthnRequest authnRequest = new AuthnRequest(authnRequestElement);
			SAMLObservable.OnAuthnRequestReceived(partnerServiceProviderConfiguration.Name, authnRequest);
			
			CheckDestination(authnRequest, localIdentityProviderConfiguration.SingleSignOnServiceUrl);

			identityProviderSession.PendingResponseState.InResponseTo = authnRequest.ID;

			// ACS URL may have been specified in the authn request.
			identityProviderSession.AssertionConsumerServiceURL = authnRequest.AssertionConsumerServiceURL;

			ssoOptions = new SSOOptions();

			ssoOptions.Subject = authnRequest.Subject;
			ssoOptions.Conditions = authnRequest.Conditions;
			ssoOptions.ForceAuthn = authnRequest.ForceAuthn;
			ssoOptions.IsPassive = authnRequest.IsPassive;
			ssoOptions.ProviderName = authnRequest.ProviderName;

			// Requested subject.
			if (authnRequest.Subject != null && authnRequest.Subject.NameID != null)
				ssoOptions.RequestedUserName = authnRequest.Subject.NameID.NameIdentifier;

			// NameID policy.
			if (authnRequest.NameIDPolicy != null)
			{
				ssoOptions.AllowCreate = authnRequest.NameIDPolicy.AllowCreate;
				ssoOptions.SPNameQualifier = authnRequest.NameIDPolicy.SPNameQualifier;
			}

			// Requested authn context.
			if (authnRequest.RequestedAuthnContext != null)
			{
				foreach (object authnContext in authnRequest.RequestedAuthnContext.AuthenticationContexts)
				{
					if (authnContext is AuthnContextClassRef)
						ssoOptions.RequestedAuthnContexts.Add(((AuthnContextClassRef)authnContext).URI);
				}
			}

			// Extract the trusted identity providers from the scoping, if any.
			AddTrustedIdentityProviders(authnRequest, ssoOptions);

			// Extract the assertion consumer service index.
			if (authnRequest.AssertionConsumerServiceIndex >= 0)
				ssoOptions.AssertionConsumerServiceIndex = authnRequest.AssertionConsumerServiceIndex;
		}

		void ProcessAuthnRequest(HttpRequest httpRequest, XmlElement authnRequestElement, string signatureAlgorithm, string signature, out SSOOptions ssoOptions)
		{
			VerifyAuthnRequestSignature(httpRequest, authnRequestElement, signatureAlgorithm, signature);

			AuthnRequest authnRequest = new AuthnRequest(authnRequestElement);
			SAMLObservable.OnAuthnRequestReceived(partnerServiceProviderConfiguration.Name, authnRequest);
			
			CheckDestination(authnRequest, localIdentityProviderConfiguration.SingleSignOnServiceUrl);

			identityProviderSession.PendingResponseState.InResponseTo = authnRequest.ID;

			// ACS URL may have been specified in the authn request.
			identityProviderSession.AssertionConsumerServiceURL = authnRequest.AssertionConsumerServiceURL;

			ssoOptions = new SSOOptions();

			ssoOptions.Subject = authnRequest.Subject;
			ssoOptions.Conditions = authnRequest.Conditions;
			ssoOptions.ForceAuthn = authnRequest.ForceAuthn;
			ssoOptions.IsPassive = authnRequest.IsPassive;
			ssoOptions.ProviderName = authnRequest.ProviderName;

			// Requested subject.
			if (authnRequest.Subject != null && authnRequest.Subject.NameID != null)
				ssoOptions.RequestedUserName = authnRequest.Subject.NameID.NameIdentifier;

			// NameID policy.
			if (authnRequest.NameIDPolicy != null)
			{
				ssoOptions.AllowCreate = authnRequest.NameIDPolicy.AllowCreate;
				ssoOptions.SPNameQualifier = authnRequest.NameIDPolicy.SPNameQualifier;
			}

			// Requested authn context.
			if (authnRequest.RequestedAuthnContext != null)
			{
				foreach (object authnContext in authnRequest.RequestedAuthnContext.AuthenticationContexts)
				{
					if (authnContext is AuthnContextClassRef)
						ssoOptions.RequestedAuthnContexts.Add(((AuthnContextClassRef)authnContext).URI);
				}
			}

			// Extract the trusted identity providers from the scoping, if any.
			AddTrustedIdentityProviders(authnRequest, ssoOptions);

			// Extract the assertion consumer service index.
			if (authnRequest.AssertionConsumerServiceIndex >= 0)
				ssoOptions.AssertionConsumerServiceIndex = authnRequest.AssertionConsumerServiceIndex;
		}

		Subject CreateSAMLSubject(string userName, string assertionConsumerServiceUrl)
		{
			// Create the subject.
			NameID nameId = new NameID(userName, null, null, partnerServiceProviderConfiguration.NameIDFormat, null);
			Subject subject = new Subject(nameId);

			// Create bearer subject confirmation.
			SubjectConfirmation subjectConfirmation = new SubjectConfirmation("urn:oasis:names:tc:SAML:2.0:cm:bearer");
			SubjectConfirmationData subjectConfirmationData = new SubjectConfirmationData();

			// Create subject confirmation data.
			subjectConfirmationData.NotOnOrAfter = DateTime.UtcNow.Add(partnerServiceProviderConfiguration.AssertionLifeTime);
			subjectConfirmationData.Recipient = GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl);

			if (identityProviderSession.PendingResponseState != null && identityProviderSession.PendingResponseState.Action == PendingAction.SendSamlResponse)
				subjectConfirmationData.InResponseTo = identityProviderSession.PendingResponseState.InResponseTo;

			subjectConfirmation.SubjectConfirmationData = subjectConfirmationData;
			subject.SubjectConfirmations.Add(subjectConfirmation);

			return subject;
		}

		AuthnStatement CreateAuthenticationStatement(string sessionIndex, string authnContext)
		{
			AuthnStatement authnStatement = new AuthnStatement();

			authnStatement.AuthnContext = new AuthnContext();
			authnStatement.SessionIndex = sessionIndex;

			// Set the default authentication context.
			if (String.IsNullOrEmpty(authnContext))
			{
				if (!String.IsNullOrEmpty(partnerServiceProviderConfiguration.AuthnContext))
					authnContext = partnerServiceProviderConfiguration.AuthnContext;
				else
					authnContext = "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified";
			}

			authnStatement.AuthnContext.AuthnContextClassRef = new AuthnContextClassRef(authnContext);

			return authnStatement;
		}

		AttributeStatement CreateAttributeStatement(SAMLAttribute[] attributes)
		{
			AttributeStatement attributeStatement = new AttributeStatement();

			foreach (SAMLAttribute attribute in attributes)
			{
				// Ensure an attribute value serializer is registered.
				if (IsXmlAttribute(attribute) && !AttributeType.IsAttributeValueSerializerRegistered(attribute.Name, attribute.NameFormat))
					AttributeType.RegisterAttributeValueSerializer(attribute.Name, attribute.NameFormat, new XmlAttributeValueSerializer());

				attributeStatement.Attributes.Add(attribute);
			}
		
			return attributeStatement;
		}

		SAMLAssertion CreateSAMLAssertion(string userName, SAMLAttribute[] attributes, string authnContext, string assertionConsumerServiceUrl)
		{
			SAMLAssertion samlAssertion = new SAMLAssertion();

			// Add the issuer name.
			samlAssertion.Issuer = new Issuer(localIdentityProviderConfiguration.Name, null, null, partnerServiceProviderConfiguration.IssuerFormat, null);

			// Create assertion conditions.
			samlAssertion.Conditions = new Conditions(partnerServiceProviderConfiguration.AssertionLifeTime);
			AudienceRestriction audienceRestriction = new AudienceRestriction();
			audienceRestriction.Audiences.Add(new Audience(partnerServiceProviderConfiguration.Name));
			samlAssertion.Conditions.ConditionsList.Add(audienceRestriction);
			
			// Add the subject.
			samlAssertion.Subject = CreateSAMLSubject(userName, assertionConsumerServiceUrl);

			// Add the statements.
			samlAssertion.Statements.Add(CreateAuthenticationStatement(samlAssertion.ID, authnContext));

			if (attributes != null && attributes.Length > 0)
				samlAssertion.Statements.Add(CreateAttributeStatement(attributes));

			// Notify observers of the assertion. The observer can choose to replace the assertion.
			samlAssertion = SAMLObservable.OnSAMLAssertionCreated(partnerServiceProviderConfiguration.Name, samlAssertion);
			
			SaveSessionState(samlAssertion);

			return samlAssertion;
		}

		IList<System.Security.Cryptography.X509Certificates.X509Certificate2> GetPartnerServiceProviderEncryptionCertificates()
		{
			IList<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = 
				SAMLController.CertificateManager.GetPartnerServiceProviderEncryptionCertificates(partnerServiceProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException(string.Format("An X.509 encryption certificate for the partner service provider {0} hasn't been configured.", partnerServiceProviderConfiguration.Name));

			return certificates;
		}

		XmlElement CreateSAMLResponse(string userName, SAMLAttribute[] attributes, string authnContext, string assertionConsumerServiceUrl)
		{
			return CreateSAMLResponse(userName, attributes, authnContext, null, assertionConsumerServiceUrl);
		}

		XmlElement CreateSAMLResponse(string userName, SAMLAttribute[] attributes, string authnContext, Status status,
			string assertionConsumerServiceUrl)
		{
			// Decide which assertion consumer service URL to use.
			assertionConsumerServiceUrl = GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl);

			// Create response.
			SAMLResponse samlResponse = new SAMLResponse();
			
			if (identityProviderSession.PendingResponseState != null && identityProviderSession.PendingResponseState.Action == PendingAction.SendSamlResponse)
				samlResponse.InResponseTo = identityProviderSession.PendingResponseState.InResponseTo;

			samlResponse.Destination = assertionConsumerServiceUrl;

			samlResponse.Issuer = new Issuer(localIdentityProviderConfiguration.Name, null, null, partnerServiceProviderConfiguration.IssuerFormat, null);

			XmlElement samlResponseElement;

			if (status == null)
			{
				samlResponse.Status = new Status("urn:oasis:names:tc:SAML:2.0:status:Success", null);

				XmlElement samlAssertionElement = CreateSAMLAssertion(userName, attributes, authnContext, assertionConsumerServiceUrl).ToXml();
		
				if (partnerServiceProviderConfiguration.SignAssertion)
				{
					System.Security.Cryptography.X509Certificates.X509Certificate2 signingCertificate = GetLocalProviderSignatureCertificates()[0];

					SAMLAssertionSignature.Generate(samlAssertionElement, CertificateHelper.GetPrivateKey(signingCertificate), signingCertificate,
						null, partnerServiceProviderConfiguration.DigestMethod, partnerServiceProviderConfiguration.SignatureMethod);
				}

				if (partnerServiceProviderConfiguration.EncryptAssertion)
				{
					System.Security.Cryptography.X509Certificates.X509Certificate2 encryptionCertificate = GetPartnerServiceProviderEncryptionCertificates()[0];

					EncryptedAssertion encryptedAssertion = new EncryptedAssertion(samlAssertionElement, encryptionCertificate,
						new EncryptionMethod(partnerServiceProviderConfiguration.KeyEncryptionMethod),
						new EncryptionMethod(partnerServiceProviderConfiguration.DataEncryptionMethod));

					samlAssertionElement = encryptedAssertion.ToXml();
				}

				samlResponse.Assertions.Add(samlAssertionElement);
			}
			else
			{
				// Set the status code to the requested value.
				samlResponse.Status = status;
			}

			// Notify observers of the response. The observer can choose to replace the response.
			samlResponse = SAMLObservable.OnSAMLResponseCreated(partnerServiceProviderConfiguration.Name, samlResponse);
			samlResponseElement = samlResponse.ToXml();

			if (partnerServiceProviderConfiguration.SignSAMLResponse)
			{
				System.Security.Cryptography.X509Certificates.X509Certificate2 signingCertificate = GetLocalProviderSignatureCertificates()[0];

				SAMLMessageSignature.Generate(samlResponseElement, CertificateHelper.GetPrivateKey(signingCertificate), signingCertificate,
					null, partnerServiceProviderConfiguration.DigestMethod, partnerServiceProviderConfiguration.SignatureMethod);
			}

			return samlResponseElement;
		}

		void SendSAMLResponse(HttpResponseBase httpResponse, XmlElement samlResponseElement, string relayState, string binding, string assertionConsumerServiceUrl)
		{
			if (string.IsNullOrEmpty(binding))
			{
				assertionConsumerServiceUrl = GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl);
				HTTPPostBinding.SendResponse(httpResponse, assertionConsumerServiceUrl, samlResponseElement, relayState);
			}
			else
			{
				SOAPBinding.SendResponse(httpResponse, samlResponseElement);
			}

			// Notify observers of the sending of the assertion.
			SAMLObservable.OnSAMLMessageSent(partnerServiceProviderConfiguration.Name, samlResponseElement, relayState, assertionConsumerServiceUrl);
		}

		void SendSAMLResponse(HttpResponse httpResponse, XmlElement samlResponseElement, string relayState, string binding, string assertionConsumerServiceUrl)
		{
			if (string.IsNullOrEmpty(binding))
			{
				assertionConsumerServiceUrl = GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl);
				HTTPPostBinding.SendResponse(httpResponse, assertionConsumerServiceUrl, samlResponseElement, relayState);
			}
			else
			{
				SOAPBinding.SendResponse(httpResponse, samlResponseElement);
			}

			// Notify observers of the sending of the assertion.
			SAMLObservable.OnSAMLMessageSent(partnerServiceProviderConfiguration.Name, samlResponseElement, relayState, assertionConsumerServiceUrl);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		public InternalSAMLIdentityProvider()
		{
			// Perform initialization if it hasn't already been performed.
			SAMLController.Initialize();

			// Retrieve the local identity provider configuration.
			localIdentityProviderConfiguration = SAMLController.ConfigurationResolver.GetLocalIdentityProviderConfiguration(SAMLController.ConfigurationName);

			if (localIdentityProviderConfiguration == null)
				throw new SAMLConfigurationException("A local identity provider must be configured.");

			LoadIdentityProviderSession();
		}

		#endregion

		#region AbstractSAMLProvider Members

		/// <summary>
		/// Gets the local provider configuration.
		/// </summary>
		public override LocalProviderConfiguration LocalProviderConfiguration
		{
			get
			{
				return localIdentityProviderConfiguration;
			}
		}

		/// <summary>
		/// Gets the partner provider configuration.
		/// </summary>
		public override PartnerProviderConfiguration PartnerProviderConfiguration
		{
			get
			{
				return partnerServiceProviderConfiguration;
			}
		}

		/// <summary>
		/// Gets the provider session state.
		/// </summary>
		public override AbstractProviderSessionState ProviderSessionState
		{
			get
			{
				return identityProviderSession;
			}
		}

		/// <summary>
		/// Gets the local provider signature certificates.
		/// </summary>
		/// <returns>A collection of certificates.</returns>
		public override IList<System.Security.Cryptography.X509Certificates.X509Certificate2> GetLocalProviderSignatureCertificates()
		{
			IList<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = 
				SAMLController.CertificateManager.GetLocalIdentityProviderSignatureCertificates(localIdentityProviderConfiguration, partnerServiceProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException("An X.509 signature certificate for the local identity provider hasn't been configured.");

			return certificates;
		}

		/// <summary>
		/// Gets the partner provider signature certificates.
		/// </summary>
		/// <returns>A collection of certificates.</returns>
		public override IList<System.Security.Cryptography.X509Certificates.X509Certificate2> GetPartnerProviderSignatureCertificates()
		{
			IList<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = 
				SAMLController.CertificateManager.GetPartnerServiceProviderSignatureCertificates(partnerServiceProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException(string.Format("An X.509 signature certificate for the partner service provider {0} hasn't been configured.", partnerServiceProviderConfiguration.Name));

			return certificates;
		}

		/// <summary>
		/// Gets the partner provider encryption certificates.
		/// </summary>
		/// <returns>A collection of certificates.</returns>
		public override IList<System.Security.Cryptography.X509Certificates.X509Certificate2> GetPartnerProviderEncryptionCertificates()
		{
			IList<System.Security.Cryptography.X509Certificates.X509Certificate2> certificates = 
				SAMLController.CertificateManager.GetPartnerServiceProviderEncryptionCertificates(partnerServiceProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException(string.Format("An X.509 encryption certificate for the partner service provider {0} hasn't been configured.", partnerServiceProviderConfiguration.Name));

			return certificates;
		}

		#endregion

		#region Identity Provider Interface

		/// <summary>
		/// Check if there are any SSO sessions with partner service providers.
		/// </summary>
		/// <returns>A boolean indicating if there are any SSO sessions.</returns>
		public bool IsSSO()
		{
			Diagnostics.Verbose("Checking if there are any SSO sessions with partner service providers.");
			LogIdentityProviderSession();

			bool sso = identityProviderSession.SSOSessions.Count > 0;

			Diagnostics.Verbose("There {0} SSO sessions with partner service providers.", sso ? "are" : "are no");

			return sso;
		}

		/// <summary>
		/// Check if there is an SSO session with the specified partner service provider.
		/// </summary>
		/// <param name="partnerIdP">The partner service provider's name.</param>
		/// <returns>A boolean indicating if there is an an SSO session.</returns>
		public bool IsSSO(string partnerIdP)
		{
			Diagnostics.Verbose("Checking if there is an SSO session with the partner service provider {0}.", partnerIdP);
			LogIdentityProviderSession();

			bool sso = identityProviderSession.SSOSessions.ContainsKey(partnerIdP);

			Diagnostics.Verbose("There is {0} SSO session with the partner service provider {1}.", sso ? "an" : "no", partnerIdP);

			return sso;
		}

		/// <summary>
		/// Checks if an SSO response is pending to a partner service provider.
		/// </summary>
		/// <returns>A boolean indicating if there are any responses pending.</returns>
		public bool IsSSOCompletionPending()
		{
			Diagnostics.Verbose("Checking if there are any SSO responses pending to partner service providers.");
			LogIdentityProviderSession();

			bool pending = identityProviderSession.PendingResponseState != null &&
				identityProviderSession.PendingResponseState.Action == PendingAction.SendSamlResponse;

			Diagnostics.Verbose("There {0} SSO responses pending to partner service providers.", pending ? "are" : "are no");

			return pending;
		}

		/// <summary>
		/// Checks if an SSO response is pending to the specified partner service provider.
		/// </summary>
		/// <param name="partnerIdP">The partner service provider's name.</param>
		/// <returns>A boolean indicating if there are responses pending.</returns>
		public bool IsSSOCompletionPending(string partnerIdP)
		{
			Diagnostics.Verbose("Checking if there is an SSO response pending to the partner service provider {0}.", partnerIdP);
			LogIdentityProviderSession();

			bool pending = identityProviderSession.PendingResponseState != null &&
				identityProviderSession.PendingResponseState.Action == PendingAction.SendSamlResponse &&
				identityProviderSession.PendingResponseState.PartnerName == partnerIdP;

			Diagnostics.Verbose("There is {0} SSO response pending to the partner service provider {1}.", pending ? "an" : "no", partnerIdP);

			return pending;
		}

		/// <summary>
		/// Check if SLO can occur with any partner service provider.
		/// </summary>
		/// <returns>A boolean indicating if there are any SSO sessions.</returns>
		public bool CanSLO()
		{
			Diagnostics.Verbose("Checking if there are any partner service providers that have successfully completed SSO and also support SLO.");
			LogIdentityProviderSession();

			bool logout = identityProviderSession.SSOSessions.Count > 0;

			if (logout)
			{
				logout = false;

				foreach (string partnerSPName in identityProviderSession.SSOSessions.Keys)
				{
					PartnerServiceProviderConfiguration partnerSPConfig = GetPartnerServiceProviderConfiguration(partnerSPName);

					if (!partnerSPConfig.DisableOutboundLogout && !string.IsNullOrEmpty(partnerSPConfig.SingleLogoutServiceUrl))
					{
						logout = true;
						break;
					}
				}
			}

			Diagnostics.Verbose("SLO to partner service providers {0} occur.", logout ? "can" : "cannot");

			return logout;
		}

		/// <summary>
		/// Check if SLO can occur with a specific partner service provider.
		/// </summary>
		/// <param name="partnerSP">The name of the partner service provider.</param>
		/// <returns>A boolean indicating if there are any SSO sessions.</returns>
		public bool CanSLO(string partnerSP)
		{
			Diagnostics.Verbose("Checking if the partner service provider {0} has successfully completed SSO and also supports SLO.", partnerSP);
			LogIdentityProviderSession();

			bool logout = identityProviderSession.SSOSessions.ContainsKey(partnerSP);

			if (logout)
			{
				PartnerServiceProviderConfiguration partnerSPConfig = GetPartnerServiceProviderConfiguration(partnerSP);

				logout = !partnerSPConfig.DisableOutboundLogout && !string.IsNullOrEmpty(partnerSPConfig.SingleLogoutServiceUrl);
			}

			Diagnostics.Verbose("SLO to the partner service provider {0} {1} occur.", partnerSP, logout ? "can" : "cannot");

			return logout;
		}

		/// <summary>
		/// Check if SLO is pending completion with any partner service provider.
		/// </summary>
		/// <returns>A boolean indicating if SLO is pending completion.</returns>
		public bool IsSLOCompletionPending()
		{
			Diagnostics.Verbose("Checking if there are any SLO responses pending to partner service providers.");
			LogIdentityProviderSession();

			bool pending = identityProviderSession.PendingResponseState != null &&
				(identityProviderSession.PendingResponseState.Action == PendingAction.SendLogoutResponse ||
				 identityProviderSession.PendingResponseState.Action == PendingAction.ReceiveLogoutResponse);

			Diagnostics.Verbose("There {0} SLO responses pending to partner service providers.", pending ? "are" : "are no");

			return pending;
		}

		/// <summary>
		/// Check if SLO is pending completion with the specified partner service provider.
		/// </summary>
		/// <param name="partnerSP">The name of the partner service provider.</param>
		/// <returns>A boolean indicating if SLO is pending completion.</returns>
		public bool IsSLOCompletionPending(string partnerSP)
		{
			Diagnostics.Verbose("Checking if there is an SLO response pending from the partner service provider {0}.", partnerSP);
			LogIdentityProviderSession();

			bool pending = identityProviderSession.PendingResponseState != null &&
				(identityProviderSession.PendingResponseState.Action == PendingAction.SendLogoutResponse ||
				 identityProviderSession.PendingResponseState.Action == PendingAction.ReceiveLogoutResponse) &&
				 identityProviderSession.PendingResponseState.PartnerName == partnerSP;

			Diagnostics.Verbose("There is {0} SLO response pending from the partner service provider {1}.", pending ? "an" : "no", partnerSP);

			return pending;
		}

		/// <summary>
		/// Gets the partner service provider a response is pending to.
		/// </summary>
		/// <returns>The partner service provider's name or null if there is no response pending.</returns>
		public string GetPartnerPendingResponse()
		{
			Diagnostics.Verbose("Getting the partner service provider pending a response.");
			LogIdentityProviderSession();

			string partner = null;

			if (identityProviderSession.PendingResponseState != null)
			{
				partner = identityProviderSession.PendingResponseState.PartnerName;
				Diagnostics.Verbose("A response is pending to the partner service provider {0}.", partner);
			}
			else
			{
				Diagnostics.Verbose("There is no response pending to a partner service provider.");
			}

			return partner;
		}

		/// <summary>
		/// Initiate SSO to a partner service provider by sending an unsolicited authentication response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page containing the SAML response.</param>
		/// <param name="userName">Name of the user.</param>
		/// <param name="attributes">Optional map of attribute names and values.</param>
		/// <param name="authnContext">The authentication context. Specify null for default.</param>
		/// <param name="relayState">The RelayState value.</param>
		/// <param name="partnerSP">The partner service provider's name. Specify null for the default configured partner service provider.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
		public void InitiateSSO(HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string authnContext,
			string relayState, string partnerSP, string assertionConsumerServiceUrl)
		{
			if (string.IsNullOrEmpty(partnerSP))
				Diagnostics.Verbose("Initiating SSO to the partner service provider.");
			else
				Diagnostics.Verbose("Initiating SSO to the partner service provider {0}.", partnerSP);

			LogIdentityProviderSession();

			if (identityProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			identityProviderSession.PendingResponseState = null;
			identityProviderSession.AssertionConsumerServiceURL = null;

			// Retrieve the configuration for the partner service provider.
			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerSP);

			// Determine whether to send to the default or specified service provider.
			partnerSP = this.PartnerProviderConfiguration.Name;

			// If no relay state is specified then use the default configured for the partner.
			if (string.IsNullOrEmpty(relayState))
				relayState = partnerServiceProviderConfiguration.RelayState;

			XmlElement samlResponseElement = CreateSAMLResponse(userName, attributes, authnContext, assertionConsumerServiceUrl);

			SendSAMLResponse(httpResponse, samlResponseElement, relayState, null, assertionConsumerServiceUrl);

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("Initiation of SSO to the partner service provider {0} has completed successfully.", partnerSP);
		}

		/// <summary>
		/// Receive an SSO request from a partner service provider.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the authentication request.</param>
		/// <param name="partnerSP">An output parameter indicating the partner service provider's name.</param>
		/// <param name="ssoOptions">An output parameter of SSO options from the service provider.</param>
		public void ReceiveSSO(HttpRequestBase httpRequest, out string partnerSP, out SSOOptions ssoOptions)
		{
			Diagnostics.Verbose("Receiving an SSO request from a partner service provider.");
			LogIdentityProviderSession();

			XmlElement authnRequestElement = null;
			string relayState = null;
			string signatureAlgorithm = null;
			string signature = null;
			string binding = null;
			ssoOptions = null;
			
			ReceiveAuthnRequest(httpRequest, out authnRequestElement, out relayState,
				out signatureAlgorithm, out signature, out binding);

			ValidateAuthnRequest(authnRequestElement);

			partnerSP = GetIssuerName(authnRequestElement);

			// Retrieve the configuration for the partner service provider.
			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerSP);

			identityProviderSession.PendingResponseState = new PendingResponseState(PendingAction.SendSamlResponse,
				partnerServiceProviderConfiguration.Name, relayState, null, binding);

			ProcessAuthnRequest(httpRequest, authnRequestElement, signatureAlgorithm, signature, out ssoOptions);

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SSO request from the partner service provider {0} has been successfully received.", partnerSP);
		}

		/// <summary>
		/// Send an SSO response to a partner service provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the authentication response.</param>
		/// <param name="userName">The user's name.</param>
		/// <param name="attributes">The user's attributes to be sent to the service provider.</param>
		/// <param name="authnContext">The authentication context.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL to override any indicated in the request or configuration.</param>
		public void SendSSO(HttpResponseBase httpResponse, string userName, SAMLAttribute[] attributes, string authnContext, string assertionConsumerServiceUrl)
		{
			SendSSO(httpResponse, userName, attributes, authnContext, null, assertionConsumerServiceUrl);
		}

		/// <summary>
		/// Send an SSO response to a partner service provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the authentication response.</param>
		/// <param name="status">A valid authn response status, other than success.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL to override any indicated in the request or configuration.</param>
		public void SendSSO(HttpResponseBase httpResponse, Status status, string assertionConsumerServiceUrl)
		{
			SendSSO(httpResponse, null, null, null, status, assertionConsumerServiceUrl);
		}

		/// <summary>
		/// Initiate SLO to partner service providers.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the logout request.</param>
		/// <param name="logoutReason">Reason for logout. Specify null for a regular logout.</param>
		/// <param name="relayState">An optional RelayState which is returned unchanged in the <see cref="ReceiveSLO"/> call.</param>
		public void InitiateSLO(HttpResponseBase httpResponse, string logoutReason, string relayState)
		{
			Diagnostics.Verbose("Initiating SLO to the partner service providers.");
			LogIdentityProviderSession();

			if (identityProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			if (!IsPartnerServiceProviderToLogout())
				throw new SAMLProtocolException("There are no partner service providers to logout.");

			identityProviderSession.LogoutReason = logoutReason;
			SendLogoutRequestToNextServiceProvider(httpResponse, relayState);
			SaveIdentityProviderSession();

			LogIdentityProviderSession();
			Diagnostics.Verbose("Initiation of SLO to the partner service providers has completed successfully.");
		}

		/// <summary>
		/// Receive an SLO request or response from a partner service provider.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the logout message.</param>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the logout request/response.</param>
		/// <param name="isRequest">An output parameter indicating if the message is a logout request or response.</param>
		/// <param name="hasCompleted">An output parameter indicating if logout has completed.</param>
		/// <param name="logoutReason">An output parameter indicating the logout reason.</param>
		/// <param name="partnerSP">An output parameter indicating the partner service provider's name.</param>
		/// <param name="relayState">An output parameter which is the original RelayState from the <see cref="InitiateSLO"/> call.
		/// It may be null for partner service provider-initiated SLO.</param>
		public void ReceiveSLO(HttpRequestBase httpRequest, HttpResponseBase httpResponse, out bool isRequest, out bool hasCompleted,
			out string logoutReason, out string partnerSP, out string relayState)
		{
			Diagnostics.Verbose("Receiving an SLO message from a partner service provider.");
			LogIdentityProviderSession();

			isRequest = false;
			hasCompleted = false;
			logoutReason = null;

			try
			{
				XmlElement samlMessageElement = null;

				string signatureAlgorithm = null;
				string signature = null;
			
				ReceiveLogoutMessage(httpRequest, out samlMessageElement, out relayState, out signatureAlgorithm, out signature, out isRequest);

				ValidateLogoutMessage(samlMessageElement);

				partnerSP = GetIssuerName(samlMessageElement);

				// Retrieve the configuration for the partner service provider.
				partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerSP);

				Diagnostics.Verbose("An SLO {0} has been received from the partner service provider {1}.", isRequest ? "request" : "response", partnerSP);

				if (isRequest)
				{
					if (partnerServiceProviderConfiguration.DisableInboundLogout)
						throw new SAMLProtocolException(string.Format("Logout from the partner service provider {0} is disabled.", partnerSP));

					identityProviderSession.PendingResponseState = new PendingResponseState(PendingAction.SendLogoutResponse,
						partnerSP, relayState, null, null);

					ProcessLogoutRequest(httpRequest, samlMessageElement, signatureAlgorithm, signature, out logoutReason);

					// To account for SPs not supporting receiving logout responses, remove
					// the partner from the session, to prevent further SLO attempts.
					identityProviderSession.SLOPendingResponseState = identityProviderSession.PendingResponseState;
					identityProviderSession.SSOSessions.Remove(partnerServiceProviderConfiguration.Name);

					// Tell the user not to return the RelayState to the partner.
					relayState = null;
				}
				else
				{
					ProcessLogoutResponse(httpRequest, samlMessageElement, signatureAlgorithm, signature);
				
					// After an inbound logout response is received there may be other partners to logout.
					if (IsPartnerServiceProviderToLogout())
					{
						// Send a logout request to the next partner.
						SendLogoutRequestToNextServiceProvider(httpResponse, relayState);

					}
					else if (identityProviderSession.SLOPendingResponseState != null)
					{
						// Send a logout response to the original initiator.
						SendLogoutResponseToInitiatingServiceProvider(httpResponse);
					}
					else
					{
						Diagnostics.Verbose("The identity provider initiated SLO has completed.");

						// Tell the user that the server-initiated SLO has completed.
						hasCompleted = true;
					}
				}
			}
			finally
			{
				if (hasCompleted)
					identityProviderSession.PendingResponseState = null;
			}

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SLO message from a partner service provider has been successfully received.");
		}

		/// <summary>
		/// Send the next SLO request or response to a partner service provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="errorMessage">The error message.</param>
		public void SendSLO(HttpResponseBase httpResponse, string errorMessage)
		{
			Diagnostics.Verbose("Sending an SLO message to a partner service provider.");
			LogIdentityProviderSession();

			bool logoutRequest = false;

			try
			{
				// There may be other partners to logout.
				if (IsPartnerServiceProviderToLogout())
				{
					logoutRequest = true;

					// Send a logout request to the next partner.
					SendLogoutRequestToNextServiceProvider(httpResponse, identityProviderSession.PendingResponseState.RelayState);
				}
				else
				{
					// Send an SLO response to the initiator.
					SendLogoutResponseToInitiatingServiceProvider(httpResponse);
				}
			}
			finally
			{
				if (!logoutRequest)
					identityProviderSession.PendingResponseState = null;
			}

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SLO message has been successfully sent to a partner service provider.");
		}

		/// <summary>
		/// Initiate SSO to a partner service provider by sending an unsolicited authentication response.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page containing the SAML response.</param>
		/// <param name="userName">Name of the user.</param>
		/// <param name="attributes">Optional map of attribute names and values.</param>
		/// <param name="authnContext">The authentication context. Specify null for default.</param>
		/// <param name="relayState">The RelayState value.</param>
		/// <param name="partnerSP">The partner service provider's name. Specify null for the default configured partner service provider.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
		public void InitiateSSO(HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string authnContext,
			string relayState, string partnerSP, string assertionConsumerServiceUrl)
		{
			if (string.IsNullOrEmpty(partnerSP))
				Diagnostics.Verbose("Initiating SSO to the partner service provider.");
			else
				Diagnostics.Verbose("Initiating SSO to the partner service provider {0}.", partnerSP);

			LogIdentityProviderSession();

			if (identityProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			identityProviderSession.PendingResponseState = null;
			identityProviderSession.AssertionConsumerServiceURL = null;

			// Retrieve the configuration for the partner service provider.
			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerSP);

			// Determine whether to send to the default or specified service provider.
			partnerSP = this.PartnerProviderConfiguration.Name;

			// If no relay state is specified then use the default configured for the partner.
			if (string.IsNullOrEmpty(relayState))
				relayState = partnerServiceProviderConfiguration.RelayState;

			XmlElement samlResponseElement = CreateSAMLResponse(userName, attributes, authnContext, assertionConsumerServiceUrl);

			SendSAMLResponse(httpResponse, samlResponseElement, relayState, null, assertionConsumerServiceUrl);

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("Initiation of SSO to the partner service provider {0} has completed successfully.", partnerSP);
		}

		/// <summary>
		/// Receive an SSO request from a partner service provider.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the authentication request.</param>
		/// <param name="partnerSP">An output parameter indicating the partner service provider's name.</param>
		/// <param name="ssoOptions">An output parameter of SSO options from the service provider.</param>
		public void ReceiveSSO(HttpRequest httpRequest, out string partnerSP, out SSOOptions ssoOptions)
		{
			Diagnostics.Verbose("Receiving an SSO request from a partner service provider.");
			LogIdentityProviderSession();

			XmlElement authnRequestElement = null;
			string relayState = null;
			string signatureAlgorithm = null;
			string signature = null;
			string binding = null;
			ssoOptions = null;
			
			ReceiveAuthnRequest(httpRequest, out authnRequestElement, out relayState,
				out signatureAlgorithm, out signature, out binding);

			ValidateAuthnRequest(authnRequestElement);

			partnerSP = GetIssuerName(authnRequestElement);

			// Retrieve the configuration for the partner service provider.
			partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerSP);

			identityProviderSession.PendingResponseState = new PendingResponseState(PendingAction.SendSamlResponse,
				partnerServiceProviderConfiguration.Name, relayState, null, binding);

			ProcessAuthnRequest(httpRequest, authnRequestElement, signatureAlgorithm, signature, out ssoOptions);

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SSO request from the partner service provider {0} has been successfully received.", partnerSP);
		}

		/// <summary>
		/// Send an SSO response to a partner service provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the authentication response.</param>
		/// <param name="userName">The user's name.</param>
		/// <param name="attributes">The user's attributes to be sent to the service provider.</param>
		/// <param name="authnContext">The authentication context.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL to override any indicated in the request or configuration.</param>
		public void SendSSO(HttpResponse httpResponse, string userName, SAMLAttribute[] attributes, string authnContext, string assertionConsumerServiceUrl)
		{
			SendSSO(httpResponse, userName, attributes, authnContext, null, assertionConsumerServiceUrl);
		}

		/// <summary>
		/// Send an SSO response to a partner service provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the authentication response.</param>
		/// <param name="status">A valid authn response status, other than success.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL to override any indicated in the request or configuration.</param>
		public void SendSSO(HttpResponse httpResponse, Status status, string assertionConsumerServiceUrl)
		{
			SendSSO(httpResponse, null, null, null, status, assertionConsumerServiceUrl);
		}

		/// <summary>
		/// Initiate SLO to partner service providers.
		/// </summary>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the logout request.</param>
		/// <param name="logoutReason">Reason for logout. Specify null for a regular logout.</param>
		/// <param name="relayState">An optional RelayState which is returned unchanged in the <see cref="ReceiveSLO"/> call.</param>
		public void InitiateSLO(HttpResponse httpResponse, string logoutReason, string relayState)
		{
			Diagnostics.Verbose("Initiating SLO to the partner service providers.");
			LogIdentityProviderSession();

			if (identityProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			if (!IsPartnerServiceProviderToLogout())
				throw new SAMLProtocolException("There are no partner service providers to logout.");

			identityProviderSession.LogoutReason = logoutReason;
			SendLogoutRequestToNextServiceProvider(httpResponse, relayState);
			SaveIdentityProviderSession();

			LogIdentityProviderSession();
			Diagnostics.Verbose("Initiation of SLO to the partner service providers has completed successfully.");
		}

		/// <summary>
		/// Receive an SLO request or response from a partner service provider.
		/// </summary>
		/// <param name="httpRequest">The HTTP request containing the logout message.</param>
		/// <param name="httpResponse">The HTTP response to use to send the web page that will forward the logout request/response.</param>
		/// <param name="isRequest">An output parameter indicating if the message is a logout request or response.</param>
		/// <param name="hasCompleted">An output parameter indicating if logout has completed.</param>
		/// <param name="logoutReason">An output parameter indicating the logout reason.</param>
		/// <param name="partnerSP">An output parameter indicating the partner service provider's name.</param>
		/// <param name="relayState">An output parameter which is the original RelayState from the <see cref="InitiateSLO"/> call.
		/// It may be null for partner service provider-initiated SLO.</param>
		public void ReceiveSLO(HttpRequest httpRequest, HttpResponse httpResponse, out bool isRequest, out bool hasCompleted,
			out string logoutReason, out string partnerSP, out string relayState)
		{
			Diagnostics.Verbose("Receiving an SLO message from a partner service provider.");
			LogIdentityProviderSession();

			isRequest = false;
			hasCompleted = false;
			logoutReason = null;

			try
			{
				XmlElement samlMessageElement = null;

				string signatureAlgorithm = null;
				string signature = null;
			
				ReceiveLogoutMessage(httpRequest, out samlMessageElement, out relayState, out signatureAlgorithm, out signature, out isRequest);

				ValidateLogoutMessage(samlMessageElement);

				partnerSP = GetIssuerName(samlMessageElement);

				// Retrieve the configuration for the partner service provider.
				partnerServiceProviderConfiguration = GetPartnerServiceProviderConfiguration(partnerSP);

				Diagnostics.Verbose("An SLO {0} has been received from the partner service provider {1}.", isRequest ? "request" : "response", partnerSP);

				if (isRequest)
				{
					if (partnerServiceProviderConfiguration.DisableInboundLogout)
						throw new SAMLProtocolException(string.Format("Logout from the partner service provider {0} is disabled.", partnerSP));

					identityProviderSession.PendingResponseState = new PendingResponseState(PendingAction.SendLogoutResponse,
						partnerSP, relayState, null, null);

					ProcessLogoutRequest(httpRequest, samlMessageElement, signatureAlgorithm, signature, out logoutReason);

					// To account for SPs not supporting receiving logout responses, remove
					// the partner from the session, to prevent further SLO attempts.
					identityProviderSession.SLOPendingResponseState = identityProviderSession.PendingResponseState;
					identityProviderSession.SSOSessions.Remove(partnerServiceProviderConfiguration.Name);

					// Tell the user not to return the RelayState to the partner.
					relayState = null;
				}
				else
				{
					ProcessLogoutResponse(httpRequest, samlMessageElement, signatureAlgorithm, signature);
				
					// After an inbound logout response is received there may be other partners to logout.
					if (IsPartnerServiceProviderToLogout())
					{
						// Send a logout request to the next partner.
						SendLogoutRequestToNextServiceProvider(httpResponse, relayState);

					}
					else if (identityProviderSession.SLOPendingResponseState != null)
					{
						// Send a logout response to the original initiator.
						SendLogoutResponseToInitiatingServiceProvider(httpResponse);
					}
					else
					{
						Diagnostics.Verbose("The identity provider initiated SLO has completed.");

						// Tell the user that the server-initiated SLO has completed.
						hasCompleted = true;
					}
				}
			}
			finally
			{
				if (hasCompleted)
					identityProviderSession.PendingResponseState = null;
			}

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SLO message from a partner service provider has been successfully received.");
		}

		/// <summary>
		/// Send the next SLO request or response to a partner service provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="errorMessage">The error message.</param>
		public void SendSLO(HttpResponse httpResponse, string errorMessage)
		{
			Diagnostics.Verbose("Sending an SLO message to a partner service provider.");
			LogIdentityProviderSession();

			bool logoutRequest = false;

			try
			{
				// There may be other partners to logout.
				if (IsPartnerServiceProviderToLogout())
				{
					logoutRequest = true;

					// Send a logout request to the next partner.
					SendLogoutRequestToNextServiceProvider(httpResponse, identityProviderSession.PendingResponseState.RelayState);
				}
				else
				{
					// Send an SLO response to the initiator.
					SendLogoutResponseToInitiatingServiceProvider(httpResponse);
				}
			}
			finally
			{
				if (!logoutRequest)
					identityProviderSession.PendingResponseState = null;
			}

			SaveIdentityProviderSession();
			LogIdentityProviderSession();
			Diagnostics.Verbose("An SLO message has been successfully sent to a partner service provider.");
		}

		#endregion
	}
}
