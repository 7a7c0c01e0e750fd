using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Bindings;
using ComponentSpace.SAML2.Configuration;
using ComponentSpace.SAML2.Data;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Notifications;
using ComponentSpace.SAML2.Protocols;
using ComponentSpace.SAML2.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Web;
using System.Xml;

namespace ComponentSpace.SAML2
{
	/// <summary>
	/// Internal SAML service provider.
	/// </summary>
	internal class InternalSAMLServiceProvider : AbstractSAMLProvider
	{
		// Private fields.
		private LocalServiceProviderConfiguration localServiceProviderConfiguration;
		private PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration;
		private ServiceProviderSession serviceProviderSession;

		private bool samlResponseSigned;
		private bool samlResponseSignatureVerified;

		static private readonly TimeSpan defaultAssertionValidityTimeSpan = new TimeSpan(1, 0, 0);

		/// <summary>
		/// Initializes a new instance of the <see cref="InternalSAMLServiceProvider"/> class.
		/// </summary>
		public InternalSAMLServiceProvider()
		{
			SAMLController.Initialize();
			this.localServiceProviderConfiguration = SAMLController.ConfigurationResolver.GetLocalServiceProviderConfiguration(SAMLController.ConfigurationName);
			LoadServiceProviderSession();
		}

		/// <summary>
		/// Gets the local provider configuration.
		/// </summary>
		/// <value>
		/// The configuration.
		/// </value>
		public override LocalProviderConfiguration LocalProviderConfiguration
		{
			get { return localServiceProviderConfiguration; }
		}

		/// <summary>
		/// Gets the partner provider configuration.
		/// </summary>
		/// <value>
		/// The configuration.
		/// </value>
		public override PartnerProviderConfiguration PartnerProviderConfiguration
		{
			get { return partnerIdentityProviderConfiguration; }
		}

		/// <summary>
		/// Gets the provider session state.
		/// </summary>
		/// <value>
		/// The session state.
		/// </value>
		public override AbstractProviderSessionState ProviderSessionState
		{
			get { return serviceProviderSession; }
		}

		/// <summary>
		/// Gets the partner identity provider configuration.
		/// </summary>
		/// <param name="partnerName">Name of the partner.</param>
		/// <returns>The configuration.</returns>
		static private PartnerIdentityProviderConfiguration GetPartnerIdentityProviderConfiguration(string partnerName)
		{
			return SAMLController.ConfigurationResolver.GetPartnerIdentityProviderConfiguration(SAMLController.ConfigurationName, partnerName);
		}

		/// <summary>
		/// Gets the local service provider signing certificates.
		/// </summary>
		/// <returns>The certificates.</returns>
		public override IList<X509Certificate2> GetLocalProviderSignatureCertificates()
		{
			IList<X509Certificate2> certificates = SAMLController.CertificateManager.GetLocalServiceProviderSignatureCertificates(localServiceProviderConfiguration,
				partnerIdentityProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException("An X.509 signature certificate for the local service provider hasn't been configured.");

			return certificates;
		}

		/// <summary>
		/// Gets the partner identity provider signature certificates.
		/// </summary>
		/// <returns>The certificates.</returns>
		public override IList<X509Certificate2> GetPartnerProviderSignatureCertificates()
		{
			IList<X509Certificate2> certificates = SAMLController.CertificateManager.GetPartnerIdentityProviderSignatureCertificates(partnerIdentityProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException(String.Format("An X.509 signature certificate for the partner identity provider {0} hasn't been configured.", partnerIdentityProviderConfiguration.Name));

			return certificates;
		}

		/// <summary>
		/// Gets the partner identity provider encryption certificate.
		/// This is used for encrypting the messages.
		/// </summary>
		/// <returns>The certificates.</returns>
		public override IList<X509Certificate2> GetPartnerProviderEncryptionCertificates()
		{
			IList<X509Certificate2> certificates = SAMLController.CertificateManager.GetPartnerIdentityProviderEncryptionCertificates(partnerIdentityProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException(String.Format("An X.509 encryption certificate for the partner identity provider {0} hasn't been configured.", partnerIdentityProviderConfiguration.Name));

			return certificates;
		}

		/// <summary>
		/// Determines whether there are any SSO sessions.
		/// </summary>
		/// <returns>
		/// <c>true</c> if there are any SSO sessions; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSSO()
		{
			Diagnostics.Verbose("Checking if there are any SSO sessions with partner identity providers.");

			LogServiceProviderSession();

			bool ssoState = serviceProviderSession.SSOSessions.Count > 0;

			Diagnostics.Verbose("There {0} SSO sessions with partner identity providers.", ssoState ? "are" : "are no");

			return ssoState;
		}

		/// <summary>
		/// Determines whether there is an SSO session with the specified partner.
		/// </summary>
		/// <param name="partnerIdP">The partner IdP.</param>
		/// <returns>
		/// <c>true</c> if there is an SSO session with the specified partner; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSSO(string partnerIdP)
		{
			Diagnostics.Verbose("Checking if there is an SSO session with the partner identity provider {0}.", partnerIdP);

			LogServiceProviderSession();

			bool ssoState = serviceProviderSession.SSOSessions.ContainsKey(partnerIdP);

			Diagnostics.Verbose("There is {0} SSO session with the partner identity provider {1}.", ssoState ? "an" : "no", partnerIdP);

			return ssoState;
		}

		/// <summary>
		/// Determines whether an SSO completion is pending.
		/// </summary>
		/// <returns>
		///   <c>true</c> if SSO completion is pending; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSSOCompletionPending()
		{
			Diagnostics.Verbose("Checking if there are any SSO responses pending from partner identity providers.");
			LogServiceProviderSession();

			bool pending = serviceProviderSession.PendingResponseState != null && serviceProviderSession.PendingResponseState.Action == PendingAction.ReceiveSamlResponse;

			Diagnostics.Verbose("There {0} SSO responses pending from partner identity providers.", pending ? "are" : "are no");

			return pending;
		}

		/// <summary>
		/// Determines whether an SSO completion is pending from the identity provider.
		/// </summary>
		/// <param name="partnerIdP">The partner IdP.</param>
		/// <returns>
		///   <c>true</c> if SSO completion is pending; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSSOCompletionPending(string partnerIdP)
		{
			Diagnostics.Verbose("Checking if there is an SSO response pending from the partner identity provider {0}.", partnerIdP);
			LogServiceProviderSession();

			bool pending = serviceProviderSession.PendingResponseState != null && serviceProviderSession.PendingResponseState.Action == PendingAction.ReceiveSamlResponse &&
				serviceProviderSession.PendingResponseState.PartnerName == partnerIdP;

			Diagnostics.Verbose("There is {0} SSO response pending from the partner identity provider {1}.", pending ? "an" : "no", partnerIdP);

			return pending;
		}

		/// <summary>
		/// Determines whether an SLO can be performed.
		/// </summary>
		/// <returns>
		///   <c>true</c> if SLO can be performed; otherwise, <c>false</c>.
		/// </returns>
		public bool CanSLO()
		{
			Diagnostics.Verbose("Checking if there are any partner identity providers that have successfully completed SSO and also support SLO.");

			LogServiceProviderSession();

			bool sloState = serviceProviderSession.SSOSessions.Count > 0;

			if (sloState)
			{
				sloState = false;

				foreach (string partnerIdP in serviceProviderSession.SSOSessions.Keys)
				{
					PartnerIdentityProviderConfiguration partnerIdPConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

					if (!partnerIdPConfiguration.DisableOutboundLogout && !String.IsNullOrEmpty(partnerIdPConfiguration.SingleLogoutServiceUrl))
					{
						sloState = true;
						break;
					}
				}
			}

			Diagnostics.Verbose("SLO to partner identity providers {0} occur.", sloState ? "can" : "cannot");

			return sloState;
		}

		/// <summary>
		/// Determines whether an SLO with the specified partner is available.
		/// </summary>
		/// <param name="partnerIdP">The partner IdP.</param>
		/// <returns>
		///   <c>true</c> if SLO is available; otherwise, <c>false</c>.
		/// </returns>
		public bool CanSLO(string partnerIdP)
		{
			Diagnostics.Verbose("Checking if the partner identity provider {0} has successfully completed SSO and also supports SLO.", partnerIdP);

			LogServiceProviderSession();

			bool sloState = serviceProviderSession.SSOSessions.ContainsKey(partnerIdP);

			if (sloState)
			{
				PartnerIdentityProviderConfiguration partnerIdPConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

				sloState = !partnerIdPConfiguration.DisableOutboundLogout && !String.IsNullOrEmpty(partnerIdPConfiguration.SingleLogoutServiceUrl);
			}

			Diagnostics.Verbose("SLO to the partner identity provider {0} {1} occur.", partnerIdP, sloState ? "can" : "cannot");

			return sloState;
		}

		/// <summary>
		/// Determines whether an SLO completion is pending.
		/// </summary>
		/// <returns>
		///   <c>true</c> if SLO completion is pending; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSLOCompletionPending()
		{
			Diagnostics.Verbose("Checking if there are any SLO responses pending to partner identity providers.");
			LogServiceProviderSession();

			bool pending = serviceProviderSession.PendingResponseState != null && (serviceProviderSession.PendingResponseState.Action == PendingAction.SendLogoutResponse ||
				serviceProviderSession.PendingResponseState.Action == PendingAction.ReceiveLogoutResponse);

			Diagnostics.Verbose("There {0} SLO responses pending to partner identity providers.", pending ? "are" : "are no");

			return pending;
		}

		/// <summary>
		/// Determines whether an SLO completion is pending from the identity provider.
		/// </summary>
		/// <param name="partnerIdP">The partner IdP.</param>
		/// <returns>
		///   <c>true</c> if SLO completion is pending; otherwise, <c>false</c>.
		/// </returns>
		public bool IsSLOCompletionPending(string partnerIdP)
		{
			Diagnostics.Verbose("Checking if there is an SLO response pending from the partner identity provider {0}.", partnerIdP);
			LogServiceProviderSession();

			bool pending = serviceProviderSession.PendingResponseState != null && (serviceProviderSession.PendingResponseState.Action == PendingAction.SendLogoutResponse ||
				serviceProviderSession.PendingResponseState.Action == PendingAction.ReceiveLogoutResponse) && serviceProviderSession.PendingResponseState.PartnerName == partnerIdP;

			Diagnostics.Verbose("There is {0} SLO response pending from the partner identity provider {1}.", pending ? "an" : "no", partnerIdP);

			return pending;
		}

		/// <summary>
		/// Gets the partner pending a response.
		/// </summary>
		/// <returns>The partner identity provider name. null if no partner is pending a response.</returns>
		public string GetPartnerPendingResponse()
		{
			Diagnostics.Verbose("Getting the partner identity provider pending a response.");
			LogServiceProviderSession();

			string partnerIdP = null;

			if (serviceProviderSession.PendingResponseState != null)
			{
				partnerIdP = serviceProviderSession.PendingResponseState.PartnerName;
				Diagnostics.Verbose("A response is pending to the partner identity provider {0}.", partnerIdP);
			}
			else
				Diagnostics.Verbose("There is no response pending to a partner identity provider.");

			return partnerIdP;
		}

		/// <summary>
		/// Initiates SSO by sending a SAML request to the specified partner identity provider.
		/// The SSO request is protected from modification by an optional XML signature.
		/// If specified, relay state can be associated with the request. Relay state can identify the
		/// target resource to be accessed at the SAML responder or indicate other application specific state.
		/// The relay state is returned when the user is redirected back to this service provider if the response is successful.
		/// The relay state may be protected from modification by an optional signature depending on the binding used.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="partnerIdP">The partner IdP. Specify null to use the configured partner identity provider.</param>
		/// <param name="ssoOptions">The SSO options. These options are only used if specified.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL. If specified, it overrides the value in the provider configuration.</param>
		/// <param name="singleSignOnServiceUrl">The single sign-on service URL. If specified, it overrides the value in the partner identity provider configuration.</param>
		/// <exception cref="SAMLConfigurationException">
		/// An SSO service URL for the partner identity provider hasn't been configured.
		/// An X.509 signature certificate for the local service provider hasn't been configured.
		/// </exception>
		public void InitiateSSO(HttpResponseBase httpResponse, string relayState, string partnerIdP, SSOOptions ssoOptions, string assertionConsumerServiceUrl, string singleSignOnServiceUrl)
		{
			if (String.IsNullOrEmpty(partnerIdP))
				Diagnostics.Verbose("Initiating SSO to the partner identity provider.");
			else
				Diagnostics.Verbose("Initiating SSO to the partner identity provider {0}.", partnerIdP);

			LogServiceProviderSession();

			if (serviceProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

			// Use the default partner identity provider name if none was specified.
			partnerIdP = this.PartnerProviderConfiguration.Name;

			XmlElement authnRequestElement = CreateAuthnRequest(ssoOptions, assertionConsumerServiceUrl, singleSignOnServiceUrl);

			SendAuthnRequest(httpResponse, authnRequestElement, relayState, singleSignOnServiceUrl);

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("Initiation of SSO to the partner identity provider {0} has completed successfully.", partnerIdP);
		}

		/// <summary>
		/// Initiates SSO by sending a SAML request to the specified partner identity provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="partnerIdP">The partner IdP. Specify null to use the configured partner identity provider.</param>
		/// <param name="ssoOptions">The SSO options. These options are only used if specified.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL. If specified, it overrides the value in the provider configuration.</param>
		/// <param name="singleSignOnServiceUrl">The single sign-on service URL. If specified, it overrides the value in the partner identity provider configuration.</param>
		public void InitiateSSO(HttpResponse httpResponse, string relayState, string partnerIdP, SSOOptions ssoOptions, string assertionConsumerServiceUrl, string singleSignOnServiceUrl)
		{
			if (String.IsNullOrEmpty(partnerIdP))
				Diagnostics.Verbose("Initiating SSO to the partner identity provider.");
			else
				Diagnostics.Verbose("Initiating SSO to the partner identity provider {0}.", partnerIdP);

			LogServiceProviderSession();

			if (serviceProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

			// Use the default partner identity provider name if none was specified.
			partnerIdP = this.PartnerProviderConfiguration.Name;

			XmlElement authnRequestElement = CreateAuthnRequest(ssoOptions, assertionConsumerServiceUrl, singleSignOnServiceUrl);

			SendAuthnRequest(httpResponse, authnRequestElement, relayState, singleSignOnServiceUrl);

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("Initiation of SSO to the partner identity provider {0} has completed successfully.", partnerIdP);
		}

		/// <summary>
		/// Receives an SSO response from the IdP. The SSO response can optionally be protected from modification by an XML signature.
		/// If present, the signed response is verified for its integrity using the configured partner identity provider signing certificate.
		/// The SAML response indicates if the SSO was successful and, if so, contains the user's name and optionally sign-on attributes.
		/// A SP-initiated response is expected by default unless overridden in the identity provider configuration.
		/// Relay state may optionally be returned. Relay state can identify the target resource to be accessed at the SAML requester or
		/// indicate other application specific state. Relay state may be protected from modification by an optional signature depending
		/// on the binding used.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="isInResponseTo"><c>true</c> if the response is response to an SP-initiated request; <c>false</c> if it's an unsolicited IdP-initiated response.</param>
		/// <param name="partnerIdP">The partner IdP that generated the response.</param>
		/// <param name="authnContext">The authentication context if one was requested and returned.</param>
		/// <param name="userName">The authenticated user's name.</param>
		/// <param name="attributes">The user's attributes returned if requested. null if no attributes were returned.</param>
		/// <param name="relayState">The relay state if any was sent.</param>
		/// <exception cref="SAMLProtocolException">
		/// NameID is null.
		/// The SAML response doesn't contain a SAML assertion.
		/// The SAML response contains multiple SAML assertions.
		/// </exception>
		/// <exception cref="SAMLSignatureException">The SAML response or assertion isn't signed.</exception>
		/// <exception cref="XmlSignatureException">The XML signature couldn't be verified.</exception>
		/// <exception cref="SAMLConfigurationException">
		/// An X.509 signature certificate for the partner identity provider hasn't been configured.
		/// An X.509 encryption certificate for the local service provider hasn't been configured.
		/// </exception>
		/// <exception cref="SAMLErrorStatusException">Error SAML response status.</exception>
		public void ReceiveSSO(HttpRequestBase httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext,
			out string userName, out SAMLAttribute[] attributes, out string relayState)
		{
			Diagnostics.Verbose("Receiving an SSO response from a partner identity provider.");
			LogServiceProviderSession();

			try
			{
				XmlElement samlResponseElement;

				ReceiveSAMLResponse(httpRequest, out samlResponseElement, out relayState);
				ValidateSAMLResponse(samlResponseElement);

				partnerIdP = GetIssuerName(samlResponseElement);
				partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

				ProcessSAMLResponse(samlResponseElement, out isInResponseTo, out authnContext, out userName, out attributes);
			}
			finally
			{
				serviceProviderSession.PendingResponseState = null;
			}

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("An SSO response from the partner identity provider {0} has been successfully received.", partnerIdP);
		}

		/// <summary>
		/// Receives an SSO response from the IdP.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="isInResponseTo"><c>true</c> if the response is response to an SP-initiated request; <c>false</c> if it's an unsolicited IdP-initiated response.</param>
		/// <param name="partnerIdP">The partner IdP that generated the response.</param>
		/// <param name="authnContext">The authentication context if one was requested and returned.</param>
		/// <param name="userName">The authenticated user's name.</param>
		/// <param name="attributes">The user's attributes returned if requested. null if no attributes were returned.</param>
		/// <param name="relayState">The relay state if any was sent.</param>
		public void ReceiveSSO(HttpRequest httpRequest, out bool isInResponseTo, out string partnerIdP, out string authnContext,
			out string userName, out SAMLAttribute[] attributes, out string relayState)
		{
			Diagnostics.Verbose("Receiving an SSO response from a partner identity provider.");
			LogServiceProviderSession();

			try
			{
				XmlElement samlResponseElement;

				ReceiveSAMLResponse(httpRequest, out samlResponseElement, out relayState);
				ValidateSAMLResponse(samlResponseElement);

				partnerIdP = GetIssuerName(samlResponseElement);
				partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

				ProcessSAMLResponse(samlResponseElement, out isInResponseTo, out authnContext, out userName, out attributes);
			}
			finally
			{
				serviceProviderSession.PendingResponseState = null;
			}

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("An SSO response from the partner identity provider {0} has been successfully received.", partnerIdP);
		}

		/// <summary>
		/// Initiates SLO by sending a SAML request to the partner identity provider.
		/// The SLO request is protected from modification by an optional XML signature.
		/// If specified, relay state can be associated with the request. Relay state can identify the
		/// target resource to be accessed at the SAML responder or indicate other application specific state.
		/// The relay state is returned if the identity provider can't connect with the service provider or there's an error.
		/// The relay state may be protected from modification by an optional signature depending on the binding used.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="logoutReason">The logout reason. This is a free-form string. It's optional and can be null.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="partnerIdP">The name of the partner identity provider with which to initiate SLO. If just one partner identity provider has been authenticated, you can specify null.</param>
		/// <exception cref="SAMLConfigurationException">
		/// A single logout service URL for the partner identity provider hasn't been configured.
		/// An X.509 signature certificate for the local service provider hasn't been configured.
		/// </exception>
		public void InitiateSLO(HttpResponseBase httpResponse, string logoutReason, string relayState, string partnerIdP)
		{
			if (String.IsNullOrEmpty(partnerIdP))
				Diagnostics.Verbose("Initiating SLO to the partner identity provider.");
			else
				Diagnostics.Verbose("Initiating SLO to the partner identity provider {0}.", partnerIdP);

			LogServiceProviderSession();

			if (serviceProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			// If no partner was specified and just one has been authenticated use it.
			if (String.IsNullOrEmpty(partnerIdP) && serviceProviderSession.SSOSessions.Count == 1)
			{
				IEnumerator<SSOSessionState> enumerator = serviceProviderSession.SSOSessions.Values.GetEnumerator();
				enumerator.MoveNext();
				partnerIdP = enumerator.Current.PartnerName;
			}

			this.partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

			// Use the default partner identity provider name if none was specified.
			partnerIdP = this.PartnerProviderConfiguration.Name;

			if (partnerIdentityProviderConfiguration.DisableOutboundLogout)
				throw new SAMLProtocolException(String.Format("Logout to the partner identity provider {0} is disabled.", partnerIdP));

			XmlElement logoutRequestElement = CreateLogoutRequest(logoutReason);

			SendLogoutRequest(httpResponse, logoutRequestElement, relayState);

			// We initiated logout to the partner identity provider so we can remove the partner identity provider session.
			this.serviceProviderSession.SSOSessions.Remove(partnerIdentityProviderConfiguration.Name);

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("Initiation of SLO to the partner identity provider {0} has completed successfully.", partnerIdP);
		}

		/// <summary>
		/// Initiates SLO by sending a SAML request to the partner identity provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="logoutReason">The logout reason. This is a free-form string. It's optional and can be null.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="partnerIdP">The name of the partner identity provider with which to initiate SLO. If just one partner identity provider has been authenticated, you can specify null.</param>
		public void InitiateSLO(HttpResponse httpResponse, string logoutReason, string relayState, string partnerIdP)
		{
			if (String.IsNullOrEmpty(partnerIdP))
				Diagnostics.Verbose("Initiating SLO to the partner identity provider.");
			else
				Diagnostics.Verbose("Initiating SLO to the partner identity provider {0}.", partnerIdP);

			LogServiceProviderSession();

			if (serviceProviderSession.PendingResponseState != null)
				Diagnostics.Verbose("The pending SAML action is being overridden.");

			// If no partner was specified and just one has been authenticated use it.
			if (String.IsNullOrEmpty(partnerIdP) && serviceProviderSession.SSOSessions.Count == 1)
			{
				IEnumerator<SSOSessionState> enumerator = serviceProviderSession.SSOSessions.Values.GetEnumerator();
				enumerator.MoveNext();
				partnerIdP = enumerator.Current.PartnerName;
			}

			this.partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

			// Use the default partner identity provider name if none was specified.
			partnerIdP = this.PartnerProviderConfiguration.Name;

			if (partnerIdentityProviderConfiguration.DisableOutboundLogout)
				throw new SAMLProtocolException(String.Format("Logout to the partner identity provider {0} is disabled.", partnerIdP));

			XmlElement logoutRequestElement = CreateLogoutRequest(logoutReason);

			SendLogoutRequest(httpResponse, logoutRequestElement, relayState);

			// We initiated logout to the partner identity provider so we can remove the partner identity provider session.
			this.serviceProviderSession.SSOSessions.Remove(partnerIdentityProviderConfiguration.Name);

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("Initiation of SLO to the partner identity provider {0} has completed successfully.", partnerIdP);
		}

		/// <summary>
		/// Receives an SLO message from the partner identity provider.
		/// The SLO message may be protected from modification by an XML signature. If present, the signed message is verified for its integrity using the configured
		/// partner identity provider signature certificate. Relay state may optionally be returned. Relay state can identify the target resource to be accessed at the
		/// SAML requester or indicate other application specific state. Relay state may be protected from modification by an optional signature depending on the
		/// binding used.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="isRequest"><c>true</c> if the response is an SLO request; <c>false</c> if an SLO response.</param>
		/// <param name="logoutReason">The reason for logout received from an identity provider's SLO request. This is a free-form string. It may be null.</param>
		/// <param name="partnerIdP">The partner IdP that generated the SLO message.</param>
		/// <param name="relayState">The relay state if it was received.</param>
		/// <exception cref="SAMLProtocolException">
		/// Logout from the partner identity provider {0} is disabled.
		/// An SLO request from the partner identity provider {0} was received unexpectedly.
		/// </exception>
		/// <exception cref="SAMLSignatureException">The SAML response or assertion isn't signed.</exception>
		/// <exception cref="XmlSignatureException">The XML signature couldn't be verified.</exception>
		/// <exception cref="SAMLConfigurationException">An X.509 certificate for the partner identity provider hasn't been configured.</exception>
		/// <exception cref="SAMLResponderException">Error SAML response status from the partner IdP.</exception>
		public void ReceiveSLO(HttpRequestBase httpRequest,  out bool isRequest, out string logoutReason, out string partnerIdP, out string relayState)
		{
			Diagnostics.Verbose("Receiving an SLO message from a partner identity provider.");
			LogServiceProviderSession();

			isRequest = false;

			try
			{
				XmlElement samlResponseElement = null;
				string responseEncoding = null;
				string queryString = null;

				ReceiveLogoutMessage(httpRequest, out samlResponseElement, out relayState, out responseEncoding, out queryString, out isRequest);
				ValidateLogoutMessage(samlResponseElement);

				partnerIdP = AbstractSAMLProvider.GetIssuerName(samlResponseElement);
				this.partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

				Diagnostics.Verbose("An SLO {0} has been received from the partner identity provider {1}.", isRequest ? "request" : "response", partnerIdP);

				logoutReason = null;

				if (isRequest)
				{
					if (partnerIdentityProviderConfiguration.DisableInboundLogout)
						throw new SAMLProtocolException(String.Format("Logout from the partner identity provider {0} is disabled.", partnerIdP));

					// Record the action to send an SLO reponse when we are able.
					serviceProviderSession.PendingResponseState = new PendingResponseState(PendingAction.SendLogoutResponse, partnerIdP, relayState, null, null);

					ProcessLogoutRequest(httpRequest, samlResponseElement, responseEncoding, queryString, out logoutReason);

					// Remove the partner identity provider session.
					this.serviceProviderSession.SSOSessions.Remove(partnerIdentityProviderConfiguration.Name);

					relayState = null;
				}
				else
					ProcessLogoutResponse(httpRequest, samlResponseElement, responseEncoding, queryString);
			}
			finally
			{
				if (!isRequest)
					serviceProviderSession.PendingResponseState = null;
			}

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("An SLO message from the partner identity provider {0} has been successfully received.", partnerIdP);
		}

		/// <summary>
		/// Receives an SLO message from the partner identity provider.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="isRequest"><c>true</c> if the response is an SLO request; <c>false</c> if an SLO response.</param>
		/// <param name="logoutReason">The reason for logout received from an identity provider's SLO request. This is a free-form string. It may be null.</param>
		/// <param name="partnerIdP">The partner IdP that generated the SLO message.</param>
		/// <param name="relayState">The relay state if it was received.</param>
		public void ReceiveSLO(HttpRequest httpRequest, out bool isRequest, out string logoutReason, out string partnerIdP, out string relayState)
		{
			Diagnostics.Verbose("Receiving an SLO message from a partner identity provider.");
			LogServiceProviderSession();

			isRequest = false;

			try
			{
				XmlElement samlResponseElement = null;
				string responseEncoding = null;
				string queryString = null;

				ReceiveLogoutMessage(httpRequest, out samlResponseElement, out relayState, out responseEncoding, out queryString, out isRequest);
				ValidateLogoutMessage(samlResponseElement);

				partnerIdP = AbstractSAMLProvider.GetIssuerName(samlResponseElement);
				this.partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(partnerIdP);

				Diagnostics.Verbose("An SLO {0} has been received from the partner identity provider {1}.", isRequest ? "request" : "response", partnerIdP);

				logoutReason = null;

				if (isRequest)
				{
					if (partnerIdentityProviderConfiguration.DisableInboundLogout)
						throw new SAMLProtocolException(String.Format("Logout from the partner identity provider {0} is disabled.", partnerIdP));

					// Record the action to send an SLO reponse when we are able.
					serviceProviderSession.PendingResponseState = new PendingResponseState(PendingAction.SendLogoutResponse, partnerIdP, relayState, null, null);

					ProcessLogoutRequest(httpRequest, samlResponseElement, responseEncoding, queryString, out logoutReason);

					// Remove the partner identity provider session.
					this.serviceProviderSession.SSOSessions.Remove(partnerIdentityProviderConfiguration.Name);

					relayState = null;
				}
				else
					ProcessLogoutResponse(httpRequest, samlResponseElement, responseEncoding, queryString);
			}
			finally
			{
				if (!isRequest)
					serviceProviderSession.PendingResponseState = null;
			}

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("An SLO message from the partner identity provider {0} has been successfully received.", partnerIdP);
		}

		/// <summary>
		/// Sends an SLO response message to the partner identity provider.
		/// If specified, an error message can be included in the SLO response.
		/// Relay state isn't sent if it wasn't received in the SLO request message.
		/// The response will be 'protected by an XML signature depending on the SLO binding.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <exception cref="SAMLProtocolException">There is no pending identity provider logout request.</exception>
		/// <exception cref="SAMLConfigurationException">
		/// A single logout from the partner identity provider hasn't been configured.
		/// An X.509 signature certificate for the local service provider hasn't been configured.
		/// </exception>
		public void SendSLO(HttpResponseBase httpResponse, string errorMessage)
		{
			Diagnostics.Verbose("Sending an SLO response to a partner identity provider.");
			LogServiceProviderSession();

			try
			{
				if (serviceProviderSession.PendingResponseState == null)
					throw new SAMLProtocolException("There is no pending identity provider logout request.");

				this.partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(serviceProviderSession.PendingResponseState.PartnerName);

				XmlElement samlResponseElement = CreateLogoutResponse(errorMessage);

				SendLogoutResponse(httpResponse, samlResponseElement, serviceProviderSession.PendingResponseState.RelayState);

				Diagnostics.Verbose("An SLO message has been successfully sent to the partner identity provider {0}.", partnerIdentityProviderConfiguration.Name);
			}
			finally
			{
				serviceProviderSession.PendingResponseState = null;
			}

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("An SLO message has been successfully sent to the partner identity provider {0}.", partnerIdentityProviderConfiguration.Name);
		}

		/// <summary>
		/// Sends an SLO response message to the partner identity provider.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="errorMessage">The error message.</param>
		/// <exception cref="SAMLProtocolException">There is no pending identity provider logout request.</exception>
		public void SendSLO(HttpResponse httpResponse, string errorMessage)
		{
			Diagnostics.Verbose("Sending an SLO response to a partner identity provider.");
			LogServiceProviderSession();

			try
			{
				if (serviceProviderSession.PendingResponseState == null)
					throw new SAMLProtocolException("There is no pending identity provider logout request.");

				this.partnerIdentityProviderConfiguration = GetPartnerIdentityProviderConfiguration(serviceProviderSession.PendingResponseState.PartnerName);

				XmlElement samlResponseElement = CreateLogoutResponse(errorMessage);

				SendLogoutResponse(httpResponse, samlResponseElement, serviceProviderSession.PendingResponseState.RelayState);

				Diagnostics.Verbose("An SLO message has been successfully sent to the partner identity provider {0}.", partnerIdentityProviderConfiguration.Name);
			}
			finally
			{
				serviceProviderSession.PendingResponseState = null;
			}

			SaveServiceProviderSession();
			LogServiceProviderSession();

			Diagnostics.Verbose("An SLO message has been successfully sent to the partner identity provider {0}.", partnerIdentityProviderConfiguration.Name);
		}

		/// <summary>
		/// Receives a SAM response from the IdP.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlResponseElement">Thje SAML response element.</param>
		/// <param name="relayState">The relay state.</param>
		static private void ReceiveSAMLResponse(HttpRequestBase httpRequest, out XmlElement samlResponseElement, out string relayState)
		{
			HTTPPostBinding.ReceiveResponse(httpRequest, out samlResponseElement, out relayState);
			SAMLObservable.OnSAMLMessageReceived(GetIssuerName(samlResponseElement), samlResponseElement, relayState);
		}

		/// <summary>
		/// Receives a SAM response from the IdP.
		/// </summary>
		/// <param name="httpRequest">The HTTP request.</param>
		/// <param name="samlResponseElement">Thje SAML response element.</param>
		/// <param name="relayState">The relay state.</param>
		static private void ReceiveSAMLResponse(HttpRequest httpRequest, out XmlElement samlResponseElement, out string relayState)
		{
			HTTPPostBinding.ReceiveResponse(httpRequest, out samlResponseElement, out relayState);
			SAMLObservable.OnSAMLMessageReceived(GetIssuerName(samlResponseElement), samlResponseElement, relayState);
		}

		/// <summary>
		/// Validates the SAML response.
		/// </summary>
		/// <param name="samlResponseElement">The SAML response element.</param>
		static private void ValidateSAMLResponse(XmlElement samlResponseElement)
		{
			// Make sure we've received the expected SAML response.
			if (!SAMLResponse.IsValid(samlResponseElement))
			{
				throw new SAMLProtocolException(String.Format("A SAML response was expected. Instead {0} was received.",	samlResponseElement.Name));
			}

			ValidateXml(samlResponseElement);
		}

		/// <summary>
		/// Loads the service provider session.
		/// </summary>
		private void LoadServiceProviderSession()
		{
			this.serviceProviderSession = null;

			if (SAMLController.SSOSessionStore != null)
				this.serviceProviderSession = (ServiceProviderSession)SAMLController.SSOSessionStore.Load(typeof(ServiceProviderSession));

			if (this.serviceProviderSession == null)
				this.serviceProviderSession = new ServiceProviderSession();
		}

		/// <summary>
		/// Saves the service provider session.
		/// </summary>
		private void SaveServiceProviderSession()
		{
			if (serviceProviderSession != null && SAMLController.SSOSessionStore != null)
				SAMLController.SSOSessionStore.Save(serviceProviderSession);
		}

		/// <summary>
		/// Logs the service provider session.
		/// </summary>
		private void LogServiceProviderSession()
		{
			if (Diagnostics.VerboseEnabled)
			{
				ISSOSessionStore ssoSessionStore = SAMLController.SSOSessionStore;
				string ssoSessionID = null;

				if (ssoSessionStore != null)
					ssoSessionID = ssoSessionStore.SessionID;

				this.serviceProviderSession.Log(ssoSessionID);
			}
		}

		/// <summary>
		/// Creates an authn request.
		/// </summary>
		/// <param name="ssoOptions">SSO options.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
		/// <param name="singleSignOnServiceUrl">The single sign-on service URL. If specified, it overrides the value in the partner identity provider configuration.</param>
		/// <returns>The authn request.</returns>
		private XmlElement CreateAuthnRequest(SSOOptions ssoOptions, string assertionConsumerServiceUrl, string singleSignOnServiceUrl)
		{
			Subject subject = null;
			Conditions conditions = null;
			string requestedUserName = null;
			bool forceAuthn = this.partnerIdentityProviderConfiguration.ForceAuthn;
			bool isPassive = false;
			bool allowCreate = true;
			string providerName = partnerIdentityProviderConfiguration.ProviderName;
			string spNameQualifier = null;
			string destination = null;

			// Use specified options to override configuration.
			if (ssoOptions != null)
			{
				subject = ssoOptions.Subject;
				conditions = ssoOptions.Conditions;
				requestedUserName = ssoOptions.RequestedUserName;
				forceAuthn = ssoOptions.ForceAuthn;
				isPassive = ssoOptions.IsPassive;
				allowCreate = ssoOptions.AllowCreate;
				
				if (ssoOptions.ProviderName != null)
					providerName = ssoOptions.ProviderName;
				
				spNameQualifier = ssoOptions.SPNameQualifier;
				destination = ssoOptions.Destination;
			}

			// Use the partner identity provider single sign-on service URL if one wasn't specified.
			if (String.IsNullOrEmpty(singleSignOnServiceUrl))
				singleSignOnServiceUrl = partnerIdentityProviderConfiguration.SingleSignOnServiceUrl;

			// Create an authn request.
			AuthnRequest authnRequest = new AuthnRequest();

			// Include the subject if one has been specified i.e. for I-SSO.
			if (subject != null)
			{
				authnRequest.Subject = subject;
			}
			else if (!String.IsNullOrEmpty(requestedUserName))
				authnRequest.Subject = new Subject(new NameID(requestedUserName, null, null, partnerIdentityProviderConfiguration.NameIDFormat, null));

			authnRequest.Conditions = conditions;
			authnRequest.ForceAuthn = forceAuthn;
			authnRequest.IsPassive = isPassive;
			authnRequest.Destination = destination != null ? destination : singleSignOnServiceUrl;
			authnRequest.Issuer = new Issuer(this.localServiceProviderConfiguration.Name, null, null, partnerIdentityProviderConfiguration.IssuerFormat, null);
			authnRequest.NameIDPolicy = new NameIDPolicy(partnerIdentityProviderConfiguration.NameIDFormat, spNameQualifier, allowCreate);
			authnRequest.ProtocolBinding = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
			authnRequest.ProviderName = providerName;

			if (ssoOptions != null && ssoOptions.AssertionConsumerServiceIndex >= 0)
				authnRequest.AssertionConsumerServiceIndex = ssoOptions.AssertionConsumerServiceIndex;
			else
			{
				// Use the local provider assertion consumer service URL if one wasn't specified.
				if (String.IsNullOrEmpty(assertionConsumerServiceUrl))
				{
					assertionConsumerServiceUrl = localServiceProviderConfiguration.AssertionConsumerServiceUrl;

					if (String.IsNullOrEmpty(assertionConsumerServiceUrl))
						Diagnostics.Verbose("An assertion consumer service URL hasn't been configured and won't be included in the authn request.");
				}

				if (!String.IsNullOrEmpty(assertionConsumerServiceUrl))
					authnRequest.AssertionConsumerServiceURL = SAML.ToAbsoluteURL(assertionConsumerServiceUrl, localServiceProviderConfiguration.ResolveToHttps);
			}

			IList<string> requestedAuthnContexts = new List<string>();
			string requestedAuthnContextComparison = null;

			if (ssoOptions != null)
			{
				requestedAuthnContexts = ssoOptions.RequestedAuthnContexts;
				requestedAuthnContextComparison = ssoOptions.RequestedAuthnContextComparison;
			}

			if (requestedAuthnContexts.Count == 0 && !String.IsNullOrEmpty(partnerIdentityProviderConfiguration.AuthnContext))
				requestedAuthnContexts.Add(partnerIdentityProviderConfiguration.AuthnContext);

			if (String.IsNullOrEmpty(requestedAuthnContextComparison))
				requestedAuthnContextComparison = partnerIdentityProviderConfiguration.AuthnContextComparison;

			if (requestedAuthnContexts.Count > 0)
			{
				RequestedAuthnContext requestedAuthnContext = new RequestedAuthnContext();

				if (!String.IsNullOrEmpty(requestedAuthnContextComparison))
					requestedAuthnContext.Comparison = requestedAuthnContextComparison;

				foreach (string requestedAuthnContextItem in requestedAuthnContexts)
					requestedAuthnContext.AuthenticationContexts.Add(new AuthnContextClassRef(requestedAuthnContextItem));

				authnRequest.RequestedAuthnContext = requestedAuthnContext;
			}

			if (ssoOptions != null && ssoOptions.TrustedIdentityProviders != null && ssoOptions.TrustedIdentityProviders.Count > 0)
			{
				authnRequest.Scoping = new Scoping();
				authnRequest.Scoping.IDPList = new IDPList();

				foreach (SSOOptions.TrustedIdentityProvider trustedIdentityProvider in ssoOptions.TrustedIdentityProviders)
				{
					IDPEntry idpEntry = new IDPEntry();

					idpEntry.ProviderID = trustedIdentityProvider.ProviderID;
					idpEntry.Name = trustedIdentityProvider.Name;

					authnRequest.Scoping.IDPList.IDPEntries.Add(idpEntry);
				}
			}

			// Allow the application to add anything custom to the request.
			authnRequest = SAMLObservable.OnAuthnRequestCreated(partnerIdentityProviderConfiguration.Name, authnRequest);

			// Record the action to receive an SSO reponse when we are able.
			serviceProviderSession.PendingResponseState = new PendingResponseState(PendingAction.ReceiveSamlResponse, partnerIdentityProviderConfiguration.Name, null, authnRequest.ID, null);

			XmlElement authnRequestElement = authnRequest.ToXml();

			// Sign the SAML request only if using HTTP POST as there is no standard way of signing HTTP Redirect SAML requests i.e. the signature parameter.
			if (partnerIdentityProviderConfiguration.SingleSignOnServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" && partnerIdentityProviderConfiguration.SignAuthnRequest)
			{
				X509Certificate2 localProviderSigningCertificate = GetLocalProviderSignatureCertificates()[0];

				SAMLMessageSignature.Generate(authnRequestElement, CertificateHelper.GetPrivateKey(localProviderSigningCertificate), localProviderSigningCertificate,
					null, partnerIdentityProviderConfiguration.DigestMethod, partnerIdentityProviderConfiguration.SignatureMethod);
			}

			return authnRequestElement;
		}

		/// <summary>
		/// Sends an authn request.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="authnRequestElement">The authn request element.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="singleSignOnServiceUrl">The single sign-on service URL. If specified, it overrides the value in the partner identity provider configuration.</param>
		private void SendAuthnRequest(HttpResponseBase httpResponse, XmlElement authnRequestElement, string relayState, string singleSignOnServiceUrl)
		{
			// Use the partner identity provider single sign-on service URL if one wasn't specified.
			if (String.IsNullOrEmpty(singleSignOnServiceUrl))
				singleSignOnServiceUrl = partnerIdentityProviderConfiguration.SingleSignOnServiceUrl;

			if (String.IsNullOrEmpty(singleSignOnServiceUrl))
				throw new SAMLConfigurationException("An SSO service URL for the partner identity provider hasn't been configured.");

			switch (partnerIdentityProviderConfiguration.SingleSignOnServiceBinding)
			{
				case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
					AsymmetricAlgorithm localProviderPrivateKey = null;

					// Use the local provider signing key if required.
					if (partnerIdentityProviderConfiguration.SignAuthnRequest)
						localProviderPrivateKey = CertificateHelper.GetPrivateKey(GetLocalProviderSignatureCertificates()[0]);

					HTTPRedirectBinding.SendRequest(httpResponse, singleSignOnServiceUrl, authnRequestElement, relayState, localProviderPrivateKey, partnerIdentityProviderConfiguration.SignatureMethod);
					break;

				case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
					HTTPPostBinding.SendRequest(httpResponse, singleSignOnServiceUrl, authnRequestElement, relayState);
					break;

				default:
					throw new SAMLConfigurationException(String.Format("The SSO binding type {0} is invalid.", partnerIdentityProviderConfiguration.SingleSignOnServiceBinding));
			}

			SAMLObservable.OnSAMLMessageSent(partnerIdentityProviderConfiguration.Name, authnRequestElement, relayState, singleSignOnServiceUrl);
		}

		/// <summary>
		/// Sends an authn request.
		/// </summary>
		/// <param name="httpResponse">The HTTP response.</param>
		/// <param name="authnRequestElement">The authn request element.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="singleSignOnServiceUrl">The single sign-on service URL. If specified, it overrides the value in the partner identity provider configuration.</param>
		private void SendAuthnRequest(HttpResponse httpResponse, XmlElement authnRequestElement, string relayState, string singleSignOnServiceUrl)
		{
			// Use the partner identity provider single sign-on service URL if one wasn't specified.
			if (String.IsNullOrEmpty(singleSignOnServiceUrl))
				singleSignOnServiceUrl = partnerIdentityProviderConfiguration.SingleSignOnServiceUrl;

			if (String.IsNullOrEmpty(singleSignOnServiceUrl))
				throw new SAMLConfigurationException("An SSO service URL for the partner identity provider hasn't been configured.");

			switch (partnerIdentityProviderConfiguration.SingleSignOnServiceBinding)
			{
				case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
					AsymmetricAlgorithm localProviderPrivateKey = null;

					// Use the local provider signing key if required.
					if (partnerIdentityProviderConfiguration.SignAuthnRequest)
						localProviderPrivateKey = CertificateHelper.GetPrivateKey(GetLocalProviderSignatureCertificates()[0]);

					HTTPRedirectBinding.SendRequest(httpResponse, singleSignOnServiceUrl, authnRequestElement, relayState, localProviderPrivateKey, partnerIdentityProviderConfiguration.SignatureMethod);
					break;

				case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
					HTTPPostBinding.SendRequest(httpResponse, singleSignOnServiceUrl, authnRequestElement, relayState);
					break;

				default:
					throw new SAMLConfigurationException(String.Format("The SSO binding type {0} is invalid.", partnerIdentityProviderConfiguration.SingleSignOnServiceBinding));
			}

			SAMLObservable.OnSAMLMessageSent(partnerIdentityProviderConfiguration.Name, authnRequestElement, relayState, singleSignOnServiceUrl);
		}

		/// <summary>
		/// Verifies the SAML response signature.
		/// </summary>
		/// <param name="samlResponseElement">The SAML response element.</param>
		/// <exception cref="SAMLConfigurationException">An X.509 certificate for the partner identity provider hasn't been configured.</exception>
		/// <exception cref="SAMLSignatureException">The SAML response isn't signed.</exception>
		private void VerifySAMLResponseSignature(XmlElement samlResponseElement)
		{
			if (!partnerIdentityProviderConfiguration.WantSAMLResponseSigned && !partnerIdentityProviderConfiguration.WantAssertionOrResponseSigned)
				return;

			if (!SAMLMessageSignature.IsSigned(samlResponseElement))
			{
				if (partnerIdentityProviderConfiguration.WantSAMLResponseSigned)
					throw new SAMLSignatureException("The SAML response isn't signed.");

				return;
			}

			samlResponseSigned = true;

			Diagnostics.Verbose("Verifying the SAML response signature.");

			CheckDigestAndSignatureMethods(samlResponseElement);

			IList<X509Certificate2> partnerIdPSigningCertificates = null;

			if (!partnerIdentityProviderConfiguration.UseEmbeddedCertificate)
				partnerIdPSigningCertificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			if (VerifySAMLMessageSignature(samlResponseElement, partnerIdPSigningCertificates))
			{
				samlResponseSignatureVerified = true;
				Diagnostics.Verbose("The SAML response signature verified.");
			}
			else
			{
				if (partnerIdentityProviderConfiguration.WantSAMLResponseSigned)
					throw new SAMLSignatureException("The SAML response signature failed to verify.");

				Diagnostics.Verbose("The SAML response signature failed to verify so the SAML assertion signature will be checked.");
			}
		}

		/// <summary>
		/// Gets the local service provider encryption certificates.
		/// </summary>
		/// <returns>The certificates.</returns>
		/// <exception cref="SAMLConfigurationException">
		/// An X.509 encryption certificate for the local service provider hasn't been configured.
		/// </exception>
		private IList<X509Certificate2> GetLocalServiceProviderEncryptionCertificates()
		{
			IList<X509Certificate2> certificates = SAMLController.CertificateManager.GetLocalServiceProviderEncryptionCertificates(localServiceProviderConfiguration,
				partnerIdentityProviderConfiguration);

			if (certificates == null || certificates.Count == 0)
				throw new SAMLConfigurationException("An X.509 encryption certificate for the local service provider hasn't been configured.");

			return certificates;
		}

		/// <summary>
		/// Decrypts the SAML assertion if encrypted.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <returns>The possibly decrypted assertion.</returns>
		/// <exception cref="SAMLConfigurationException">
		/// An X.509 encryption certificate for the local service provider hasn't been configured.
		/// </exception>
		/// <exception cref="SAMLEncryptionException">The SAML assertion isn't encrypted.</exception>
		private object DecryptSAMLAssertion(object samlAssertion)
		{
			EncryptedAssertion encryptedAssertion = samlAssertion as EncryptedAssertion;

			if (partnerIdentityProviderConfiguration.WantAssertionEncrypted && encryptedAssertion == null)
				throw new SAMLEncryptionException("The SAML assertion isn't encrypted.");

			if (encryptedAssertion == null)
				return samlAssertion;

			Diagnostics.Verbose("Decrypting the SAML assertion.");

			IList<X509Certificate2> localServiceProviderEncryptionCertificates = GetLocalServiceProviderEncryptionCertificates();

			EncryptionMethod keyEncryptionMethod = new EncryptionMethod(partnerIdentityProviderConfiguration.KeyEncryptionMethod);
			EncryptionMethod dataEncryptionMethod = new EncryptionMethod(partnerIdentityProviderConfiguration.DataEncryptionMethod);

			// Try each certificate until decryption is successful or we run out of certificates.
			Exception exception = null;

			foreach (X509Certificate2 encryptionCertificate in localServiceProviderEncryptionCertificates)
			{
				try
				{
					Diagnostics.Verbose("The X.509 certificate with subject name {0}, serial number {1} and thumbprint {2} is being used to decrypt the SAML assertion.",
						encryptionCertificate.Subject, encryptionCertificate.SerialNumber, encryptionCertificate.Thumbprint);

					XmlElement assertionElement = encryptedAssertion.DecryptToXml(CertificateHelper.GetPrivateKey(encryptionCertificate), keyEncryptionMethod, dataEncryptionMethod);

					Diagnostics.Verbose("The SAML assertion decryption was successful.");

					ValidateXml(assertionElement);

					return assertionElement;
				}
				catch (Exception ex)
				{
					// Remember the last exception so we can throw it if all decrypts fail.
					exception = ex;
				}
			}

			// Throw the last exception.
			throw exception;
		}

		/// <summary>
		/// Verifies the SAML assertion signature.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <exception cref="SAMLConfigurationException">An X.509 certificate for the partner identity provider hasn't been configured.</exception>
		/// <exception cref="SAMLSignatureException">The SAML assertion isn't signed.</exception>
		private void VerifySAMLAssertionSignature(object samlAssertion)
		{
			if (!partnerIdentityProviderConfiguration.WantAssertionSigned && !(partnerIdentityProviderConfiguration.WantAssertionOrResponseSigned && !samlResponseSignatureVerified))
				return;

			if (!(samlAssertion is XmlElement && SAMLAssertionSignature.IsSigned((XmlElement)samlAssertion)))
			{
				if (partnerIdentityProviderConfiguration.WantAssertionSigned)
					throw new SAMLSignatureException("The SAML assertion isn't signed.");

				if (!samlResponseSigned)
					throw new SAMLSignatureException("Neither the SAML response nor assertion is signed.");

				throw new SAMLSignatureException("The SAML response failed to verify and the assertion isn't signed.");
			}

			Diagnostics.Verbose("Verifying the SAML assertion signature.");

			XmlElement assertionElement = (XmlElement)samlAssertion;

			CheckDigestAndSignatureMethods(assertionElement);

			IList<X509Certificate2> partnerIdPSigningCertificates = null;

			if (!partnerIdentityProviderConfiguration.UseEmbeddedCertificate)
				partnerIdPSigningCertificates = GetPartnerProviderSignatureCertificates();
			else
				Diagnostics.Verbose("The embedded certificate is being used for the signature verification.");

			if (VerifySAMLAssertionSignature(assertionElement, partnerIdPSigningCertificates))
				Diagnostics.Verbose("The SAML assertion signature verified.");
			else
			{
				if (partnerIdentityProviderConfiguration.WantAssertionSigned)
					throw new SAMLSignatureException("The SAML assertion signature failed to verify.");

				if (samlResponseSigned)
					throw new SAMLSignatureException("Neither the SAML response nor assertion signature verified.");

				throw new SAMLSignatureException("The SAML assertion failed to verify and the response isn't signed.");
			}
		}

		/// <summary>
		/// Gets the SAML assertion from the SAML response.
		/// </summary>
		/// <param name="samlResponse">The SAML response.</param>
		/// <param name="samlResponseElement">The SAML response element.</param>
		/// <returns>The SAML assertion.</returns>
		/// <exception cref="SAMLConfigurationException">An X.509 encryption certificate for the service provider hasn't been configured.</exception>
		/// <exception cref="SAMLProtocolException">
		/// The SAML response doesn't contain a SAML assertion.
		/// The SAML response contains multiple SAML assertions.
		/// </exception>
		private SAMLAssertion GetSAMLAssertion(SAMLResponse samlResponse, XmlElement samlResponseElement)
		{
			if (samlResponse.Assertions.Count == 0)
				throw new SAMLProtocolException("The SAML response doesn't contain a SAML assertion.");

			if (samlResponse.Assertions.Count > 1)
				throw new SAMLProtocolException("The SAML response contains multiple SAML assertions.");

			object samlAssertion = samlResponse.Assertions[0];

			// Decrypt the SAML assertion if it is encrypted.
			samlAssertion = DecryptSAMLAssertion(samlAssertion);

			// Verify the SAML assertion signature.
			VerifySAMLAssertionSignature(samlAssertion);

			XmlElement samlAssertionElement;

			if (samlAssertion is XmlElement)
			{
				samlAssertionElement = (XmlElement)samlAssertion;
				samlAssertion = new SAMLAssertion(samlAssertionElement);
			}
			else
			{
				samlAssertionElement = SAMLAssertion.Find(samlResponseElement)[0];
			}

			SAMLObservable.OnSAMLAssertionReceived(partnerIdentityProviderConfiguration.Name, (SAMLAssertion)samlAssertion);

			return (SAMLAssertion)samlAssertion;
		}

		/// <summary>
		/// Checks for assertion replay.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <exception cref="SAMLProtocolException">The SAML assertion is being replayed.</exception>
		private void CheckForAssertionReplay(SAMLAssertion samlAssertion)
		{
			if (partnerIdentityProviderConfiguration.DisableAssertionReplayCheck)
				return;

			// ID cache is optional so exit of one isn't configured.
			if (SAMLController.IDCache == null)
				return;

			DateTime expirationDateTime = DateTime.UtcNow + defaultAssertionValidityTimeSpan;

			// Use the not on or after time from the assertion if available.
			if (samlAssertion.Conditions != null && samlAssertion.Conditions.NotOnOrAfter != DateTime.MaxValue)
			{
				expirationDateTime = samlAssertion.Conditions.NotOnOrAfter + partnerIdentityProviderConfiguration.ClockSkew;

				// Don't bother caching if the assertion has expired.
				if (expirationDateTime <= DateTime.UtcNow)
					return;
			}

			if (!SAMLController.IDCache.Add(samlAssertion.ID, expirationDateTime))
				throw new SAMLProtocolException("The SAML assertion is being replayed.");
		}

		/// <summary>
		/// Checks the recipient.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <exception cref="SAMLProtocolException">
		/// The SAML recipient doesn't match the local service provider name or assertion consumer service URL.
		/// </exception>
		private void CheckRecipient(SAMLAssertion samlAssertion)
		{
			// Disable the check if configured. This isn't a recommended configuration.
			if (this.partnerIdentityProviderConfiguration.DisableRecipientCheck)
				return;

			bool checkFailed = false;
			string recipient = null;

			if (samlAssertion.Subject != null)
			{
				string assertionConsumerServiceUrl = SAML.ToAbsoluteURL(localServiceProviderConfiguration.AssertionConsumerServiceUrl,
					localServiceProviderConfiguration.ResolveToHttps);

				foreach (SubjectConfirmation subjectConfirmation in samlAssertion.Subject.SubjectConfirmations)
				{
					if (subjectConfirmation.SubjectConfirmationData != null && !String.IsNullOrEmpty(subjectConfirmation.SubjectConfirmationData.Recipient))
					{
						checkFailed = true;
						recipient = subjectConfirmation.SubjectConfirmationData.Recipient;

						if (recipient.Equals(localServiceProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase))
							return;

						if (!String.IsNullOrEmpty(assertionConsumerServiceUrl) && recipient.Equals(assertionConsumerServiceUrl, StringComparison.OrdinalIgnoreCase))
							return;

						Diagnostics.Verbose("The SAML recipient {0} doesn't match the local service provider name {1}.", recipient, localServiceProviderConfiguration.Name);

						if (!String.IsNullOrEmpty(assertionConsumerServiceUrl))
							Diagnostics.Verbose("The SAML recipient {0} doesn't match the assertion consumer service URL {1}.", recipient, assertionConsumerServiceUrl);
					}
				}
			}

			if (checkFailed)
				throw new SAMLProtocolException(String.Format("The SAML recipient {0} doesn't match the local service provider name or assertion consumer service URL.", recipient));

			Diagnostics.Verbose("The SAML assertion doesn't include a recipient.");
		}

		/// <summary>
		/// Checks the time period is within validity.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <exception cref="SAMLProtocolException">The SAML assertion is outside the valid time period.</exception>
		private void CheckWithinTimePeriod(SAMLAssertion samlAssertion)
		{
			// Disable the check if configured. This isn't a recommended configuration.
			if (this.partnerIdentityProviderConfiguration.DisableTimePeriodCheck)
				return;

			if (!samlAssertion.Conditions.IsWithinTimePeriod(this.partnerIdentityProviderConfiguration.ClockSkew))
				throw new SAMLProtocolException("The SAML assertion is outside the valid time period.");
		}

		/// <summary>
		/// Checks the audience restriction.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <exception cref="SAMLProtocolException">
		/// The audience restriction doesn't match the expected audience restriction.
		/// </exception>
		private void CheckAudienceRestriction(SAMLAssertion samlAssertion)
		{
			// Disable the check if configured. This isn't a recommended configuration.
			if (this.partnerIdentityProviderConfiguration.DisableAudienceRestrictionCheck)
				return;

			bool checkFailed = false;
			string audienceRestriction = null;

			foreach (ICondition condition in samlAssertion.Conditions.ConditionsList)
			{
				if (condition is AudienceRestriction)
				{
					foreach (Audience audience in ((AudienceRestriction)condition).Audiences)
					{
						if (!String.IsNullOrEmpty(audience.URI))
						{
							checkFailed = true;
							audienceRestriction = audience.URI;

							if (!audienceRestriction.Equals(localServiceProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase))
								Diagnostics.Verbose("The audience restriction {0} doesn't match the expected audience restriction {1}.", audienceRestriction, localServiceProviderConfiguration.Name);
							else
								return;
						}
					}
				}
			}

			if (checkFailed)
				throw new SAMLProtocolException(String.Format("The audience restriction {0} doesn't match the expected audience restriction {1}.", audienceRestriction, localServiceProviderConfiguration.Name));

			Diagnostics.Verbose("The SAML assertion doesn't include an audience restriction.");
		}

		/// <summary>
		/// Checks the conditions.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		private void CheckConditions(SAMLAssertion samlAssertion)
		{
			if (samlAssertion.Conditions == null)
				return;

			CheckWithinTimePeriod(samlAssertion);
			CheckAudienceRestriction(samlAssertion);
		}

		/// <summary>
		/// Checks the authn context.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <exception cref="SAMLProtocolException">
		/// The authn context doesn't match the expected authn context.
		/// The SAML assertion doesn't include an authn context.
		/// </exception>
		private void CheckAuthnContext(SAMLAssertion samlAssertion)
		{
			if (this.partnerIdentityProviderConfiguration.DisableAuthnContextCheck)
				return;

			if (String.IsNullOrEmpty(this.partnerIdentityProviderConfiguration.AuthnContext) ||
				this.partnerIdentityProviderConfiguration.AuthnContext == "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified")
			{
				Diagnostics.Verbose("The SAML authn context won't be checked as an authn context hasn't been specified.");
				return;
			}

			bool checkFailed = false;
			string authnContext = null;

			foreach (AuthnStatement authnStatement in samlAssertion.GetAuthenticationStatements())
			{
				if (authnStatement.AuthnContext != null && authnStatement.AuthnContext.AuthnContextClassRef != null &&
					!String.IsNullOrEmpty(authnStatement.AuthnContext.AuthnContextClassRef.URI))
				{
					checkFailed = true;
					authnContext = authnStatement.AuthnContext.AuthnContextClassRef.URI;

					if (!authnContext.Equals(this.partnerIdentityProviderConfiguration.AuthnContext, StringComparison.OrdinalIgnoreCase))
						Diagnostics.Verbose("The authn context {0} doesn't match the expected authn context {1}.", authnContext, this.partnerIdentityProviderConfiguration.AuthnContext);
					else
						return;
				}
			}

			string failureMessage = null;

			if (checkFailed)
				failureMessage = String.Format("The authn context {0} doesn't match the expected authn context {1}.", authnContext, this.partnerIdentityProviderConfiguration.AuthnContext);
			else
				failureMessage = "The SAML assertion doesn't include an authn context.";

			throw new SAMLProtocolException(failureMessage);
		}

		/// <summary>
		/// Gets the authn context from the SAML assertion.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <returns>The authn context.</returns>
		private string GetAuthnContext(SAMLAssertion samlAssertion)
		{
			foreach (AuthnStatement authnStatement in samlAssertion.GetAuthenticationStatements())
			{
				if (authnStatement.AuthnContext != null && authnStatement.AuthnContext.AuthnContextClassRef != null &&
					!String.IsNullOrEmpty(authnStatement.AuthnContext.AuthnContextClassRef.URI))
					return authnStatement.AuthnContext.AuthnContextClassRef.URI;
			}

			return null;
		}

		/// <summary>
		/// Processes the SAML assertion.
		/// </summary>
		/// <param name="samlAssertion">The SAML assertion.</param>
		/// <param name="authnContext">The authentication context if one was requested and returned.</param>
		/// <param name="userName">The authenticated user's name.</param>
		/// <param name="attributes">The user's attributes returned if requested.</param>
		private void ProcessSAMLAssertion(SAMLAssertion samlAssertion, out string authnContext, out string userName, out SAMLAttribute[] attributes)
		{
			// Check for assertion replay.
			CheckForAssertionReplay(samlAssertion);

			// Check the recipient.
			CheckRecipient(samlAssertion);

			// Check the conditions.
			CheckConditions(samlAssertion);

			// Check the authn context.
			CheckAuthnContext(samlAssertion);

			Diagnostics.Verbose("The SAML assertion has passed all security checks.");

			authnContext = GetAuthnContext(samlAssertion);

			// Get the user name.
			userName = samlAssertion.GetNameID();

			Diagnostics.Verbose("The name identifier from the SAML assertion is: {0}", userName);

			attributes = null;

			List<SAMLAttribute> samlAttributes = new List<SAMLAttribute>();

			// Save the attributes if present.
			foreach (AttributeStatement attributeStatement in samlAssertion.GetAttributeStatements())
			{
				foreach (SAMLAttribute samlAttribute in attributeStatement.GetUnencryptedAttributes())
					samlAttributes.Add(samlAttribute);
			}

			if (samlAttributes.Count > 0)
				attributes = samlAttributes.ToArray();

			SaveSessionState(samlAssertion);
		}

		/// <summary>
		/// Gets the in response to.
		/// </summary>
		/// <param name="samlResponse">The SAML response.</param>
		/// <returns>The request ID.</returns>
		private string GetInResponseTo(SAMLResponse samlResponse)
		{
			string inResponseTo = samlResponse.InResponseTo;

			// Gather InResponseTo from the ACS in the assertion subject confirmation if not present at the protocol level.
			if (String.IsNullOrEmpty(inResponseTo))
			{
				SAMLAssertion samlAssertion = samlResponse.GetUnsignedAssertion();

				if (samlAssertion != null && samlAssertion.Subject != null)
				{
					foreach (SubjectConfirmation subjectConfirmation in samlAssertion.Subject.SubjectConfirmations)
					{
						if (subjectConfirmation.SubjectConfirmationData != null && !String.IsNullOrEmpty(subjectConfirmation.SubjectConfirmationData.InResponseTo))
						{
							inResponseTo = subjectConfirmation.SubjectConfirmationData.InResponseTo;
							break;
						}
					}
				}
			}

			return inResponseTo;
		}

		/// <summary>
		/// Checks the in response to value in the SAML response.
		/// </summary>
		/// <param name="inResponseTo">The request identifier in the SAML response from the identity provider.</param>
		/// <exception cref="SAMLProtocolException">
		/// An IdP-initiated SAML response from {0} was received unexpectedly.
		/// An SP-initiated SAML response from {0} was received unexpectedly.
		/// </exception>
		private void CheckInResponseTo(string inResponseTo)
		{
			if (this.partnerIdentityProviderConfiguration.DisableInResponseToCheck)
				return;

			bool needInResponseTo = !String.IsNullOrEmpty(inResponseTo);
			bool needResponse = serviceProviderSession.PendingResponseState != null && serviceProviderSession.PendingResponseState.Action == PendingAction.ReceiveSamlResponse;

			// Check if the response is an SP-initiated.
			if (needInResponseTo)
			{
				if (needResponse)
					CheckPendingResponseState(inResponseTo);
				else
					throw new SAMLProtocolException(String.Format("An SP-initiated SAML response from {0} was received unexpectedly.", partnerIdentityProviderConfiguration.Name));
			}
			else
			{
				// There's a pending SSO response. Remove it to allow this unsolicited SAML response.
				if (needResponse)
				{
					if (partnerIdentityProviderConfiguration.OverridePendingAuthnRequest)
						Diagnostics.Verbose("A SAML response from the partner identity provider {0} is overriding the pending authentication request sent to {1}.", partnerIdentityProviderConfiguration.Name, serviceProviderSession.PendingResponseState.PartnerName);
					else
						throw new SAMLProtocolException("An IdP-initiated SAML response from " + partnerIdentityProviderConfiguration.Name + " was received unexpectedly.");
				}
			}
		}

		/// <summary>
		/// Processes the SAML response.
		/// </summary>
		/// <param name="samlResponseElement">The SAML response element.</param>
		/// <param name="isInResponseTo"><c>true</c> if the response is response to an SP-initiated request; <c>false</c> if it's an unsolicited IdP-initiated response.</param>
		/// <param name="authnContext">The authentication context if one was requested and returned.</param>
		/// <param name="userName">Name of the user.</param>
		/// <param name="attributes">The user's attributes returned if requested.</param>
		/// <exception cref="SAMLProtocolException">
		/// An IdP-initiated response from {0} was received unexpectedly.
		/// Another SAML response was expected.
		/// </exception>
		/// <exception cref="SAMLErrorStatusException">Status code was not success.</exception>
		private void ProcessSAMLResponse(XmlElement samlResponseElement, out bool isInResponseTo, out string authnContext,
			out string userName, out SAMLAttribute[] attributes)
		{
			userName = null;
			attributes = null;

			// Verify the SAML response signature.
			VerifySAMLResponseSignature(samlResponseElement);

			SAMLResponse samlResponse = new SAMLResponse(samlResponseElement);

			SAMLObservable.OnSAMLResponseReceived(partnerIdentityProviderConfiguration.Name, samlResponse);

			CheckDestination(samlResponse, localServiceProviderConfiguration.AssertionConsumerServiceUrl);

			string inResponseTo = GetInResponseTo(samlResponse);

			isInResponseTo = !String.IsNullOrEmpty(inResponseTo);

			CheckInResponseTo(inResponseTo);

			if (!isInResponseTo && partnerIdentityProviderConfiguration.DisableIdPInitiatedSso)
			{
				throw new SAMLNotSupportedException(string.Format("IdP-initiated SSO from {0} is disabled.", partnerIdentityProviderConfiguration.Name));
			}

			if (!samlResponse.IsSuccess())
			{
				string detailsMessage = string.Empty;

				if (samlResponse.Status != null)
					detailsMessage = samlResponse.Status.ToString();

				throw new SAMLErrorStatusException(string.Format("An error SAML response status was received. {0}", detailsMessage), samlResponse.Status);
			}

			SAMLAssertion samlAssertion = GetSAMLAssertion(samlResponse, samlResponseElement);

			ProcessSAMLAssertion(samlAssertion, out authnContext, out userName, out attributes);
		}
	}
}
