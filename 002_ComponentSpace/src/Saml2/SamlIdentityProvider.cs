#region Imports

using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Bindings.Artifact;
using ComponentSpace.Saml2.Bindings.Post;
using ComponentSpace.Saml2.Bindings.Redirect;
using ComponentSpace.Saml2.Bindings.Soap;
using ComponentSpace.Saml2.Cache;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Events;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Notifications;
using ComponentSpace.Saml2.Protocols;
using ComponentSpace.Saml2.Session;
using ComponentSpace.Saml2.Session.State;
using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.XmlSecurity.Encryption;
using ComponentSpace.Saml2.XmlSecurity.Signature;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;

#endregion

namespace ComponentSpace.Saml2
{
	/// <summary>
	/// SAML identity provider.
	/// </summary>
	public class SamlIdentityProvider : SamlProvider,
		ISamlIdentityProvider
	{
		#region Fields

		private readonly ILogger<SamlIdentityProvider> logger;

		private LocalIdentityProviderConfiguration? localIdentityProviderConfiguration;

		private PartnerServiceProviderConfiguration? partnerServiceProviderConfiguration;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ComponentSpace.Saml2.SamlIdentityProvider"/> class.
		/// </summary>
		/// <param name="httpContextAccessor">HTTP context accessor.</param>
		/// <param name="samlConfigurationNameResolver">SAML configuration name resolver.</param>
		/// <param name="samlConfigurationResolver">SAML configuration resolver.</param>
		/// <param name="certificateManager">Certificate manager.</param>
		/// <param name="certificateLoader">Certificate Loader.</param>
		/// <param name="idCache">ID cache.</param>
		/// <param name="ssoSessionStore">Single sign-on session store.</param>
		/// <param name="httpPostBinding">HTTP POST binding.</param>
		/// <param name="httpRedirectBinding">HTTP redirect binding.</param>
		/// <param name="httpArtifactBinding">HTTP artifact binding.</param>
		/// <param name="artifactCache">Artifact cache.</param>
		/// <param name="soapBinding">SOAP binding.</param>
		/// <param name="urlUtility">URL utility.</param>
		/// <param name="samlSchemaValidator">SAML schema validator.</param>
		/// <param name="xmlSignature">XML signature.</param>
		/// <param name="xmlEncryption">XML encryption.</param>
		/// <param name="cookiePolicyOptions">Cookie policy options.</param>
		/// <param name="loggerFactory">Logger factory.</param>
		public SamlIdentityProvider(IHttpContextAccessor httpContextAccessor, ISamlConfigurationNameResolver samlConfigurationNameResolver,
			ISamlConfigurationResolver samlConfigurationResolver, ICertificateManager certificateManager, ICertificateLoader certificateLoader,
			IIDCache idCache, ISsoSessionStore ssoSessionStore, IHttpPostBinding httpPostBinding, IHttpRedirectBinding httpRedirectBinding, IHttpArtifactBinding httpArtifactBinding,
			IArtifactCache artifactCache, ISoapBinding soapBinding, IUrlUtility urlUtility, ISamlSchemaValidator samlSchemaValidator,
			IXmlSignature xmlSignature, IXmlEncryption xmlEncryption, IOptionsMonitor<CookiePolicyOptions> cookiePolicyOptions, ILoggerFactory loggerFactory)
			: base(httpContextAccessor, samlConfigurationNameResolver, samlConfigurationResolver, certificateManager, certificateLoader, idCache, ssoSessionStore,
				httpPostBinding, httpRedirectBinding, httpArtifactBinding, artifactCache, soapBinding, urlUtility, samlSchemaValidator, xmlSignature, xmlEncryption,
				cookiePolicyOptions, loggerFactory)
		{
			logger = loggerFactory.CreateLogger<SamlIdentityProvider>();
		}

		#endregion

		#region Events

		/// <summary>
		/// Gets or sets the identity provider events.
		/// </summary>
		/// <value>The identity provider events.</value>
		public ISamlIdentityProviderEvents? Events { get; set; } = new SamlIdentityProviderEvents();

		#endregion

		#region Methods

		/// <summary>
		/// Initiates single sign-on to a partner service provider.
		/// </summary>
		/// <param name="partnerName">Partner service provider name.</param>
		/// <param name="userID">User ID.</param>
		/// <param name="attributes">SAML attributes.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="authnContext">Authentication context.</param>
		/// <param name="nameIDFormat">The name ID format to use instead of the partner service provider's name ID format.</param>
		public async Task InitiateSsoAsync(string partnerName, string userID, IList<SamlAttribute>? attributes, string? relayState,
			string? authnContext, string? nameIDFormat)
		{
			try
			{
				logger.LogDebug("Initiating SSO to the partner service provider " + partnerName + ".");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();
				await GetPartnerSpConfigurationAsync(partnerName);

				var samlResponseElement = await CreateSamlResponseAsync(userID, attributes, authnContext, nameIDFormat, null, null, null);

				await SaveSamlStateAsync();

				if (string.IsNullOrEmpty(relayState))
				{
					relayState = partnerServiceProviderConfiguration!.RelayState;
				}

				await SendSamlResponseAsync(samlResponseElement, relayState, null, null);
				SamlSubject.OnSamlResponseSent(partnerName, samlResponseElement, relayState);
				LogSessionState();
				logger.LogDebug("Initiation of SSO to the partner service provider " + partnerName + " has completed successfully.");
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(100), exception, "Initiation of SSO to the partner service provider " + partnerName + " has failed.");
				throw;
			}
		}

		/// <summary>
		/// Receives a single sign-on request from a partner service provider.
		/// </summary>
		public async Task<IIdpSsoResult?> ReceiveSsoAsync()
		{
			try
			{
				logger.LogDebug("Receiving an SSO request from a partner service provider.");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();

				var receiveResult = await ReceiveMessageAsync();
				var authnRequestElement = receiveResult.Message.CreateDocument().DocumentElement!;

				if (Events?.OnReceiveMessage != null)
				{
					authnRequestElement = Events.OnReceiveMessage(HttpContextAccessor.HttpContext!, authnRequestElement);
				}

				ValidateAuthnRequest(authnRequestElement);

				var issuerName = GetIssuerName(authnRequestElement);
				var partnerName = await GetPartnerSpConfigurationNameAsync(issuerName);

				await GetPartnerSpConfigurationAsync(partnerName);

				SamlSubject.OnAuthnRequestReceived(partnerName, authnRequestElement, receiveResult.RelayState!);

				var idpSsoResult = await ProcessAuthnRequestAsync(authnRequestElement, receiveResult.SignatureAlgorithm, receiveResult.Signature, receiveResult.RelayState, receiveResult.Binding);

				idpSsoResult!.PartnerName = partnerServiceProviderConfiguration!.Name;

				await SaveSamlStateAsync();
				LogSessionState();
				logger.LogDebug("An SSO request from the partner service provider " + partnerName + " has been successfully received.");

				return idpSsoResult;
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(100), exception, "Receiving an SSO request from a partner service provider has failed.");
				throw;
			}
		}

		/// <summary>
		/// Sends a single sign-on response to a partner service provider.
		/// </summary>
		/// <param name="userID">User ID. If specified, it takes precedence over the SAML request.</param>
		/// <param name="attributes">SAML attributes. If specified, they take precedence over the SAML request.</param>
		/// <param name="authnContext">The authentication context. If specified, it takes precedence over the SAML request.</param>
		/// <param name="nameIDFormat">The name ID format. If specified, it takes precedence over the SAML request.</param>
		/// <param name="correlationID">The correlation ID.</param>
		public async Task SendSsoAsync(string? userID, IList<SamlAttribute>? attributes, string? authnContext,
			string? nameIDFormat, string? correlationID)
		{
			await SendSsoAsync(userID, attributes, authnContext, nameIDFormat, null, correlationID);
		}

		/// <summary>
		/// Sends a single sign-on response with a non-success status to a partner service provider.
		/// </summary>
		/// <param name="status">The response status.</param>
		/// <param name="correlationID">The correlation ID.</param>
		public async Task SendSsoAsync(Status status, string correlationID)
		{
			await SendSsoAsync(null, null, null, null, status, correlationID);
		}

		/// <summary>
		/// Initiates single logout of partner service providers.
		/// </summary>
		/// <param name="logoutReason">The logout reason.</param>
		/// <param name="relayState">Relay state.</param>
		public async Task InitiateSloAsync(string? logoutReason, string? relayState)
		{
			try
			{
				logger.LogDebug("Initiating SLO to the partner service providers.");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();

				if (!await IsPartnerServiceProviderToLogoutAsync())
				{
					throw new SamlProtocolException("There are no partner service providers to logout.");
				}

				var partnerName = await GetPartnerServiceProviderToLogoutAsync();

				await GetPartnerSpConfigurationAsync(partnerName);

				var logoutRequestElement = await CreateLogoutRequestAsync(logoutReason);

				// Save the logout reason for later when we send the logout request to the second partner service provider.
				SamlState.IdentityProviderSessionState!.LogoutReason = logoutReason;

				await SaveSamlStateAsync();

				logger.LogDebug("Sending an SLO request to the partner service provider " + partnerName + ".");

				await SendLogoutRequestAsync(logoutRequestElement, relayState);
				SamlSubject.OnLogoutRequestSent(partnerName, logoutRequestElement, relayState);

				LogSessionState();
				logger.LogDebug("Initiation of SLO to the partner service providers has completed successfully.");
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(101), exception, "Initiation of SLO to the partner service providers has failed.");
				throw;
			}
		}

		/// <summary>
		/// Receives a single logout request.
		/// </summary>
		public async Task<ISloResult?> ReceiveSloAsync()
		{
			var sloResult = new SloResult();

			try
			{
				logger.LogDebug("Receiving an SLO message from a partner service provider.");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();

				var receiveResult = await ReceiveMessageAsync();
				var xmlElement = receiveResult.Message.CreateDocument().DocumentElement!;

				if (Events?.OnReceiveMessage != null)
				{
					xmlElement = Events.OnReceiveMessage(HttpContextAccessor.HttpContext!, xmlElement);
				}

				ValidateXml(xmlElement);

				var issuerName = GetIssuerName(xmlElement);

				sloResult.PartnerName = await GetPartnerSpConfigurationNameAsync(issuerName);
				sloResult.RelayState = receiveResult.RelayState;

				await GetPartnerSpConfigurationAsync(sloResult.PartnerName);

				if (LogoutRequest.IsValid(xmlElement))
				{
					logger.LogDebug("An SLO request has been received from the partner service provider " + sloResult.PartnerName + ".");

					if (partnerServiceProviderConfiguration!.DisableInboundLogout)
					{
						throw new SamlProtocolException("Logout from the partner service provider " + sloResult.PartnerName + " is disabled.");
					}

					SamlSubject.OnLogoutRequestReceived(sloResult.PartnerName, xmlElement, receiveResult.RelayState!);

					(sloResult.CorrelationID, sloResult.LogoutReason) = await ProcessLogoutRequestAsync(xmlElement, receiveResult.SignatureAlgorithm, receiveResult.Signature, receiveResult.RelayState, receiveResult.Binding);

					// Save the logout reason for later when we send the logout request to the second partner service provider.
					SamlState.IdentityProviderSessionState!.LogoutReason = sloResult.LogoutReason;
				}
				else if (LogoutResponse.IsValid(xmlElement))
				{
					logger.LogDebug("An SLO response has been received from the partner service provider " + sloResult.PartnerName + ".");

					sloResult.IsResponse = true;
					SamlSubject.OnLogoutResponseReceived(sloResult.PartnerName, xmlElement, receiveResult.RelayState!);

					await ProcessLogoutResponseAsync(xmlElement, receiveResult.SignatureAlgorithm, receiveResult.Signature, receiveResult.RelayState);

					// Check whether the local identity provider needs to logout another partner service provider.
					// Or whether an SLO response needs to be sent to the partner service provider that initiated the logout.
					if (await IsPartnerServiceProviderToLogoutAsync())
					{
						var partnerName = await GetPartnerServiceProviderToLogoutAsync();

						await GetPartnerSpConfigurationAsync(partnerName);

						var logoutRequestElement = await CreateLogoutRequestAsync(SamlState.IdentityProviderSessionState!.LogoutReason);

						logger.LogDebug("Sending an SLO request to the partner service provider " + partnerName + ".");

						await SendLogoutRequestAsync(logoutRequestElement, receiveResult.RelayState);
						SamlSubject.OnLogoutRequestSent(partnerName, logoutRequestElement, receiveResult.RelayState);
					}
					else
					{
						var pendingResponseState = SamlState.IdentityProviderSessionState!.GetPendingResponseState(PendingAction.SendLogoutResponse);

						if (pendingResponseState != null)
						{
							await GetPartnerSpConfigurationAsync(pendingResponseState.PartnerName);

							var logoutResponseElement = await CreateLogoutResponseAsync(null, pendingResponseState.InResponseTo);

							SamlState.IdentityProviderSessionState.PendingResponseStates.Remove(pendingResponseState.CorrelationID);

							logger.LogDebug("Sending an SLO response to the initiating partner service provider " + pendingResponseState.PartnerName + ".");

							await SendLogoutResponseAsync(logoutResponseElement, pendingResponseState.RelayState);
							SamlSubject.OnLogoutResponseSent(pendingResponseState.PartnerName, logoutResponseElement, pendingResponseState.RelayState);
						}
						else
						{
							logger.LogDebug("The identity provider initiated SLO has completed.");
							sloResult.HasCompleted = true;
							SamlState.IdentityProviderSessionState!.LogoutReason = null;
						}
					}
				}
				else
				{
					throw new SamlProtocolException("A SAML logout message was expected. Instead " + xmlElement.Name + " was received.");
				}

				await SaveSamlStateAsync();
				LogSessionState();
				logger.LogDebug("An SLO message from a partner service provider has been successfully received.");

				return sloResult;
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(101), exception, "Receiving an SLO message from a partner service provider has failed.");
				throw;
			}
		}

		/// <summary>
		/// Sends a single logout response to a partner service provider that initiated single logout.
		/// </summary>
		/// <param name="errorMessage">An optional error message to include in the logout response.</param>
		/// <param name="correlationID">The correlation ID.</param>
		public async Task SendSloAsync(string? errorMessage, string? correlationID)
		{
			try
			{
				logger.LogDebug("Sending an SLO message to a partner service provider.");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();

				if (await IsPartnerServiceProviderToLogoutAsync())
				{
					var partnerName = await GetPartnerServiceProviderToLogoutAsync();

					await GetPartnerSpConfigurationAsync(partnerName);

					var logoutRequestElement = await CreateLogoutRequestAsync(SamlState.IdentityProviderSessionState!.LogoutReason);

					logger.LogDebug("Sending an SLO request to the partner service provider " + partnerName + ".");

					await SendLogoutRequestAsync(logoutRequestElement, null);
					SamlSubject.OnLogoutRequestSent(partnerName, logoutRequestElement, null);
				}
				else
				{
					// Find a pending logout response for the correlation ID.
					// Or, for compatibility, the first logout response.
					PendingResponseState? pendingResponseState = correlationID != null ?
						SamlState.IdentityProviderSessionState!.GetPendingResponseState(correlationID) :
						SamlState.IdentityProviderSessionState!.GetPendingResponseState(PendingAction.SendLogoutResponse);

					if (pendingResponseState == null)
					{
						throw new SamlProtocolException("There is no pending SLO response to send.");
					}

					SamlState.IdentityProviderSessionState.PendingResponseStates.Remove(pendingResponseState.CorrelationID);

					await GetPartnerSpConfigurationAsync(pendingResponseState.PartnerName);

					var logoutResponseElement = await CreateLogoutResponseAsync(errorMessage, pendingResponseState.InResponseTo);

					logger.LogDebug("Sending an SLO response to the initiating partner service provider " + pendingResponseState.PartnerName + ".");

					await SendLogoutResponseAsync(logoutResponseElement, pendingResponseState.RelayState);
					SamlSubject.OnLogoutResponseSent(pendingResponseState.PartnerName, logoutResponseElement, pendingResponseState.RelayState);
				}

				await SaveSamlStateAsync();
				LogSessionState();
				logger.LogDebug("An SLO message has been successfully sent to a partner service provider.");
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(101), exception, "Sending an SLO message to the partner service provider has failed.");
				throw;
			}
		}

		/// <summary>
		/// Gets the SSO status.
		/// </summary>
		public override async Task<ISsoStatus> GetStatusAsync()
		{
			await LoadSamlStateAsync();

			return new IdpSsoStatus(SamlConfigurationResolver, SamlState);
		}

		/// <summary>
		/// Clears the SAML session. SSO is reset.
		/// </summary>
		/// <param name="partnerName">Name of the partner.</param>
		public override async Task ClearSessionAsync(string? partnerName = null)
		{
			await LoadSamlStateAsync();

			if (string.IsNullOrEmpty(partnerName))
			{
				// Clear all protocol state.
				SamlState.IdentityProviderSessionState = null;
			}
			else if (SamlState.IdentityProviderSessionState != null)
			{
				// Clear state for specified partner service provider.
				SamlState.IdentityProviderSessionState.RemoveSsoSessionState(partnerName);
			}

			await SaveSamlStateAsync();
			logger.LogDebug("The SAML configuration state has been cleared.");
		}

		/// <summary>
		/// Resolves an artifact request.
		/// </summary>
		public override async Task ResolveArtifactAsync()
		{
			try
			{
				logger.LogDebug("Receiving an artifact resolve request from a partner service provider.");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();

				var receiveResult = await SoapBinding.ReceiveRequestAsync();
				var artifactResolveElement = receiveResult.Message.CreateDocument().DocumentElement!;

				if (Events?.OnReceiveMessage != null)
				{
					artifactResolveElement = Events.OnReceiveMessage(HttpContextAccessor.HttpContext!, artifactResolveElement);
				}

				ValidateArtifactResolve(artifactResolveElement);

				var issuerName = GetIssuerName(artifactResolveElement);
				var partnerName = await GetPartnerSpConfigurationNameAsync(issuerName);

				await GetPartnerSpConfigurationAsync(partnerName);

				await ProcessArtifactResolveAsync(artifactResolveElement);

				await SaveSamlStateAsync();
				LogSessionState();
				logger.LogDebug("An artifact response has been sent to the partner service provider " + partnerName + ".");
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(100), exception, "Resolving an artifact from a partner service provider has failed.");
				throw;
			}
		}

		/// <summary>
		/// Loads the SAML protocol state.
		/// </summary>
		internal override async Task LoadSamlStateAsync()
		{
			await base.LoadSamlStateAsync();

			SamlState.IdentityProviderSessionState ??= new IdentityProviderSessionState();
		}

		/// <summary>
		/// Gets the local provider configuration.
		/// </summary>
		/// <value>The local provider configuration.</value>
		internal override LocalProviderConfiguration LocalProviderConfiguration
		{
			get { return localIdentityProviderConfiguration!; }
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <value>The partner provider configuration.</value>
		internal override PartnerProviderConfiguration PartnerProviderConfiguration
		{
			get { return partnerServiceProviderConfiguration!; }
		}

		/// <summary>
		/// Gets the provider session state.
		/// </summary>
		/// <value>The provider session state.</value>
		internal override ProviderSessionState ProviderSessionState
		{
			get { return SamlState.IdentityProviderSessionState!; }
		}

		/// <summary>
		/// Gets the provider events.
		/// </summary>
		/// <value>The provider events.</value>
		internal override ISamlProviderEvents? ProviderEvents
		{
			get { return Events; }
		}

		/// <summary>
		/// Gets the local provider signature certificates.
		/// </summary>
		/// <returns>X.509 certificate list.</returns>
		internal override async Task<DisposableList<X509Certificate2>> GetLocalProviderSignatureCertificatesAsync()
		{
			var certificates = await CertificateManager.GetLocalIdentityProviderSignatureCertificatesAsync(localIdentityProviderConfiguration!, partnerServiceProviderConfiguration!);

			if (certificates == null || certificates.Count == 0)
			{
				throw new SamlConfigurationException("A valid X.509 signature certificate for the local identity provider hasn't been configured.");
			}

			return new DisposableList<X509Certificate2>(certificates);
		}

		/// <summary>
		/// Gets the partner service provider signature certificates.
		/// </summary>
		/// <returns>The signature certificate list.</returns>
		internal override async Task<DisposableList<X509Certificate2>> GetPartnerProviderSignatureCertificatesAsync()
		{
			var certificates = await CertificateManager.GetPartnerServiceProviderSignatureCertificatesAsync(partnerServiceProviderConfiguration!);

			if (certificates == null || certificates.Count == 0)
			{
				throw new SamlConfigurationException("A valid X.509 signature certificate for the partner service provider " + partnerServiceProviderConfiguration!.Name + " hasn't been configured.");
			}

			return new DisposableList<X509Certificate2>(certificates);
		}

		/// <summary>
		/// Gets the partner service provider encryption certificates.
		/// </summary>
		/// <returns>The encryption certificate list.</returns>
		internal override async Task<DisposableList<X509Certificate2>> GetPartnerProviderEncryptionCertificatesAsync()
		{
			var certificates = await CertificateManager.GetPartnerServiceProviderEncryptionCertificatesAsync(partnerServiceProviderConfiguration!);

			if (certificates == null || certificates.Count == 0)
			{
				throw new SamlConfigurationException("A valid X.509 encryption certificate for the partner service provider " + partnerServiceProviderConfiguration!.Name + " hasn't been configured.");
			}

			return new DisposableList<X509Certificate2>(certificates);
		}

		/// <summary>
		/// Identifies the artifact source.
		/// </summary>
		/// <param name="httpArtifact">HTTP artifact.</param>
		internal override async Task IdentifyArtifactSourceAsync(HttpArtifactType4 httpArtifact)
		{
			var partnerNames = await SamlConfigurationResolver.GetPartnerServiceProviderNamesAsync(GetConfigurationName());

			foreach (var partnerName in partnerNames)
			{
				if (HttpArtifactType4.CreateSourceId(partnerName).SequenceEqual(httpArtifact.SourceID))
				{
					partnerServiceProviderConfiguration = await SamlConfigurationResolver.GetPartnerServiceProviderConfigurationAsync(GetConfigurationName(), partnerName);

					if (partnerServiceProviderConfiguration == null)
					{
						throw new SamlConfigurationException("The partner service provider " + partnerName + " is not configured.");
					}

					return;
				}
			}

			throw new SamlConfigurationException("A partner service provider couldn't be determined from the HTTP artifact source ID.");
		}

		/// <summary>
		/// Gets the local identity provider configuration.
		/// </summary>
		async Task GetLocalIdpConfigurationAsync()
		{
			localIdentityProviderConfiguration = await SamlConfigurationResolver.GetLocalIdentityProviderConfigurationAsync(GetConfigurationName());

			if (localIdentityProviderConfiguration == null)
			{
				throw new SamlConfigurationException("The local identity provider is not configured.");
			}
		}

		/// <summary>
		/// Gets the partner service provider configuration name.
		/// </summary>
		/// <param name="issuerName">Issuer name.</param>
		async Task<string> GetPartnerSpConfigurationNameAsync(string issuerName)
		{
			// Determine the partner service provider configuration name for the issuer.
			var partnerName = await SamlConfigurationNameResolver.GetPartnerServiceProviderNameAsync(GetConfigurationName(), issuerName);
			return partnerName;
		}

		/// <summary>
		/// Gets the partner service provider configuration.
		/// </summary>
		/// <param name="partnerName">Partner name.</param>
		async Task GetPartnerSpConfigurationAsync(string partnerName)
		{
			partnerServiceProviderConfiguration = await SamlConfigurationResolver.GetPartnerServiceProviderConfigurationAsync(GetConfigurationName(), partnerName);

			if (partnerServiceProviderConfiguration == null)
			{
				throw new SamlConfigurationException("The partner service provider " + partnerName + " is not configured.");
			}
		}

		/// <summary>
		/// Sends a single sign-on response to a partner service provider.
		/// </summary>
		/// <param name="userID">User ID. If specified, it takes precedence over the SAML request.</param>
		/// <param name="attributes">SAML attributes. If specified, they take precedence over the SAML request.</param>
		/// <param name="authnContext">The authentication context. If specified, it takes precedence over the SAML request.</param>
		/// <param name="nameIDFormat">The name ID format. If specified, it takes precedence over the SAML request. It does not take precedence over the partner service provider configuration.</param>
		/// <param name="status">The SAML response status.</param>
		/// <param name="correlationID">The correlation ID.</param>
		async Task SendSsoAsync(string? userID, IList<SamlAttribute>? attributes, string? authnContext,
			string? nameIDFormat, Status? status, string? correlationID)
		{
			try
			{
				logger.LogDebug("Sending an SSO response to a partner service provider.");
				await LoadSamlStateAsync();
				LogSessionState();

				await GetLocalIdpConfigurationAsync();

				var pendingResponseState = correlationID != null ?
					SamlState.IdentityProviderSessionState!.GetPendingResponseState(correlationID) :
					SamlState.IdentityProviderSessionState!.GetPendingResponseState(PendingAction.SendSamlResponse);

				if (pendingResponseState == null)
				{
					throw new SamlProtocolException(correlationID != null ?
					 "There is no pending SAML response for the correlation ID " + correlationID + "." :
                     "There is no service provider pending a SAML response.");
				}

				SamlState.IdentityProviderSessionState.PendingResponseStates.Remove(pendingResponseState.CorrelationID);

				logger.LogDebug("A SAML response is pending to the partner service provider " + pendingResponseState.PartnerName + ".");

				await GetPartnerSpConfigurationAsync(pendingResponseState.PartnerName);

				var samlResponseElement = await CreateSamlResponseAsync(userID, attributes, authnContext, nameIDFormat,
					status, pendingResponseState.InResponseTo, pendingResponseState.ResponseUrl);

				// Save sessions states that need to be persisted, e.g. single logout requests.
				await SaveSamlStateAsync();

				await SendSamlResponseAsync(samlResponseElement, pendingResponseState.RelayState,
					pendingResponseState.ResponseUrl, pendingResponseState.ResponseBinding);
				SamlSubject.OnSamlResponseSent(partnerServiceProviderConfiguration!.Name, samlResponseElement, pendingResponseState.RelayState);

				LogSessionState();

				logger.LogDebug("Sending an SSO response to the partner service provider " + pendingResponseState.PartnerName + " has completed successfully.");
			}
			catch (Exception exception)
			{
				logger.LogError(new EventId(100), exception, "Sending an SSO response to the partner service provider has failed.");
				throw;
			}
		}

		/// <summary>
		/// Gets the partner service provider encryption certificates.
		/// </summary>
		/// <returns>The encryption certificate list.</returns>
		async Task<DisposableList<X509Certificate2>> GetPartnerServiceProviderEncryptionCertificatesAsync()
		{
			var certificates = await CertificateManager.GetPartnerServiceProviderEncryptionCertificatesAsync(partnerServiceProviderConfiguration!);

			if (certificates == null || certificates.Count == 0)
			{
				throw new SamlConfigurationException("A valid X.509 encryption certificate for the partner service provider " + partnerServiceProviderConfiguration!.Name + " hasn't been configured.");
			}

			return new DisposableList<X509Certificate2>(certificates);
		}

		/// <summary>
		/// Creates a SAML response.
		/// </summary>
		/// <param name="userID">User ID.</param>
		/// <param name="attributes">Attributes.</param>
		/// <param name="authnContext">The authentication context class.</param>
		/// <param name="nameIDFormat">The name ID format.</param>
		/// <param name="status">The response status.</param>
		/// <param name="inResponseTo">The in-response-to ID.</param>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
		async Task<XmlElement> CreateSamlResponseAsync(string? userID,
			IList<SamlAttribute>? attributes, string? authnContext, string? nameIDFormat, Status? status, string? inResponseTo, string? assertionConsumerServiceUrl)
		{
			logger.LogDebug("Constructing a SAML response.");

			assertionConsumerServiceUrl = ToAbsoluteUrl(GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl));

			var samlResponse = new SamlResponse
			{
				InResponseTo = inResponseTo,
				Destination = assertionConsumerServiceUrl,
				Issuer = new Issuer
				{
					Name = localIdentityProviderConfiguration!.Name,
					Format = partnerServiceProviderConfiguration!.IssuerFormat,
					NameQualifier = partnerServiceProviderConfiguration.IssuerQualifier
				}
			};

			if (status == null)
			{
				samlResponse.Status = new Status("urn:oasis:names:tc:SAML:2.0:status:Success", null);

				logger.LogDebug("Constructing a SAML assertion.");

				ApplyMappingRules(ref userID, ref attributes);

				var samlAssertion = await CreateSamlAssertion(userID, attributes, authnContext, nameIDFormat, inResponseTo, assertionConsumerServiceUrl);

				SamlState.IdentityProviderSessionState!.AddSsoSessionState(CreateSsoSessionState(partnerServiceProviderConfiguration!.Name, samlAssertion));

				var samlAssertionElement = samlAssertion.ToXml();

				if (logger.IsEnabled(LogLevel.Debug))
				{
					logger.LogDebug("SAML assertion: " + samlAssertionElement.OuterXml);
				}

				if (partnerServiceProviderConfiguration!.SignAssertion)
				{
					logger.LogDebug("Signing the SAML assertion.");

					using (var certificates = await GetLocalProviderSignatureCertificatesAsync())
					{
						var certificate = certificates.List[0];

						using (var privateKey = certificate.GetPrivateAsymmetricAlgorithm())
						{
							GenerateXmlSignature(samlAssertionElement, privateKey, partnerServiceProviderConfiguration.DigestAlgorithm,
								partnerServiceProviderConfiguration.SignatureAlgorithm, "#default saml ds xs xsi", certificate);
						}
					}
				}

				if (partnerServiceProviderConfiguration.EncryptAssertion)
				{
					logger.LogDebug("Encrypting the SAML assertion.");

					using (var certificates = await GetPartnerServiceProviderEncryptionCertificatesAsync())
					{
						var certificate = certificates.List[0];
						XmlElement? encryptedDataElement = null;

						using (var publicKey = certificate.GetPublicAsymmetricAlgorithm())
						{
							logger.LogDebug($"Encryption certificate subject: {certificate.Subject}, serial number: {certificate.SerialNumber}, thumbprint: {certificate.Thumbprint}");

							// Encrypt the SAML assertion.
							encryptedDataElement = EncryptXml(samlAssertionElement, publicKey, partnerServiceProviderConfiguration.KeyEncryptionAlgorithm,
								partnerServiceProviderConfiguration.DataEncryptionAlgorithm, certificate, partnerServiceProviderConfiguration.KeyEncryptionDigestAlgorithm,
								partnerServiceProviderConfiguration.KeyEncryptionMaskGenerationFunction);
						}

						// Replace the clear text SAML assertion with an encrypted one.
						EncryptedAssertion encryptedAssertion = new()
						{
							EncryptedData = encryptedDataElement!,
						};

						samlAssertionElement = encryptedAssertion.ToXml();
					}
				}

				samlResponse.Assertions.Add(new AssertionListItem(samlAssertionElement));
			}
			else
			{
				samlResponse.Status = status;
			}

			if (Events?.OnSamlResponseCreated != null)
			{
				samlResponse = Events.OnSamlResponseCreated(HttpContextAccessor.HttpContext!, samlResponse)!;
			}

			var samlResponseElement = samlResponse.ToXml();

			// Sign the message.
			if (partnerServiceProviderConfiguration!.SignSamlResponse)
			{
				logger.LogDebug("Signing the SAML response.");

				using (var certificates = await GetLocalProviderSignatureCertificatesAsync())
				{
					var certificate = certificates.List[0];

					using (var privateKey = certificate.GetPrivateAsymmetricAlgorithm())
					{
						GenerateXmlSignature(samlResponseElement, privateKey, partnerServiceProviderConfiguration.DigestAlgorithm,
							partnerServiceProviderConfiguration.SignatureAlgorithm, "#default samlp saml ds xs xsi", certificate);
					}
				}
			}

			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("SAML response: " + samlResponseElement.OuterXml);
			}

			return samlResponseElement;
		}

		/// <summary>
		/// Gets the assertion consumer service URL.
		/// </summary>
		string GetAssertionConsumerServiceUrl(string? assertionConsumerServiceUrl)
		{
			if (!string.IsNullOrEmpty(assertionConsumerServiceUrl))
			{
				// Use the specified assertion consumer service URL, which overrides the configuration.
				return assertionConsumerServiceUrl;
			}

			if (!string.IsNullOrEmpty(partnerServiceProviderConfiguration!.AssertionConsumerServiceUrl))
			{
				// Use the assertion consumer service URL from the configuration.
				return partnerServiceProviderConfiguration.AssertionConsumerServiceUrl;
			}

			throw new SamlConfigurationException("An assertion consumer service URL must be configured for the partner service provider.");
		}

		/// <summary>
		/// Creates the SAML assertion.
		/// </summary>
		/// <returns>SAML assertion.</returns>
		/// <param name="userID">User ID.</param>
		/// <param name="attributes">Attributes.</param>
		/// <param name="authnContext">The authentication context class.</param>
		/// <param name="nameIDFormat">The name ID format.</param>
		/// <param name="inResponseTo">In response to ID.</param>
		/// <param name="assertionConsumerServiceUrl">Assertion consumer service URL.</param>
		async Task<SamlAssertion> CreateSamlAssertion(string? userID, IList<SamlAttribute>? attributes,
			string? authnContext, string? nameIDFormat, string? inResponseTo, string? assertionConsumerServiceUrl)
		{
			var samlAssertion = new SamlAssertion
			{
				Issuer = new Issuer
				{
					Name = localIdentityProviderConfiguration!.Name,
					Format = partnerServiceProviderConfiguration!.IssuerFormat,
					NameQualifier = partnerServiceProviderConfiguration.IssuerQualifier
				},
				Conditions = new Conditions(partnerServiceProviderConfiguration.AssertionLifeTime)
			};

			var audienceRestriction = new AudienceRestriction();
			audienceRestriction.Audiences.Add(new Audience { Uri = partnerServiceProviderConfiguration.Name });
			samlAssertion.Conditions.ConditionList.Add(audienceRestriction);

			samlAssertion.Subject = await CreateSamlSubjectAsync(userID, nameIDFormat, inResponseTo, assertionConsumerServiceUrl);

			// Create the authentication statement.
			samlAssertion.Statements.Add(CreateAuthenticationStatement(samlAssertion.ID, authnContext));

			if (attributes != null && attributes.Count > 0)
			{
				// Create the attribute statement.
				samlAssertion.Statements.Add(CreateAttributeStatement(attributes));
			}

			if (Events?.OnSamlAssertionCreated != null)
			{
				samlAssertion = Events.OnSamlAssertionCreated(HttpContextAccessor.HttpContext!, samlAssertion!)!;
			}

			return samlAssertion;
		}

		/// <summary>
		/// Creates the SAML subject.
		/// </summary>
		/// <returns>SAML subject.</returns>
		/// <param name="userID">User ID.</param>
		/// <param name="nameIDFormat">The name ID format.</param>
		/// <param name="inResponseTo">In response to ID.</param>
		/// <param name="assertionConsumerServiceUrl">Assertion consumer service UR.</param>
		async Task<Subject> CreateSamlSubjectAsync(string? userID, string? nameIDFormat,
			string? inResponseTo, string? assertionConsumerServiceUrl)
		{
			var subject = new Subject();

			if (!string.IsNullOrEmpty(userID))
			{
				if (string.IsNullOrEmpty(nameIDFormat) && !string.IsNullOrEmpty(partnerServiceProviderConfiguration!.NameIDFormat))
				{
					nameIDFormat = partnerServiceProviderConfiguration.NameIDFormat;
				}

				subject.NameID = new NameID
				{
					Name = userID,
					Format = nameIDFormat,
					NameQualifier = partnerServiceProviderConfiguration!.NameIDQualifier
				};

				if (partnerServiceProviderConfiguration.EncryptNameID)
				{
					logger.LogDebug("Encrypting the Name ID.");

					var nameIDElement = subject.NameID.ToXml();

					using (var certificates = await GetPartnerServiceProviderEncryptionCertificatesAsync())
					{
						var certificate = certificates.List[0];
						XmlElement? encryptedDataElement = null;

						using (var publicKey = certificate.GetPublicAsymmetricAlgorithm())
						{
							logger.LogDebug($"Encryption certificate subject: {certificate.Subject}, serial number: {certificate.SerialNumber}, thumbprint: {certificate.Thumbprint}");

							// Encrypt Name ID.
							encryptedDataElement = EncryptXml(nameIDElement, publicKey, partnerServiceProviderConfiguration.KeyEncryptionAlgorithm,
								partnerServiceProviderConfiguration.DataEncryptionAlgorithm, certificate, partnerServiceProviderConfiguration.KeyEncryptionDigestAlgorithm,
								partnerServiceProviderConfiguration.KeyEncryptionMaskGenerationFunction);
						}

						// Replace clear text Name ID with encrypted Name ID.
						subject.EncryptedID = new EncryptedID()
						{
							EncryptedData = encryptedDataElement!
						};

						subject.NameID = null;
					}
				}
			}

			var subjectConfirmation = new SubjectConfirmation { Method = "urn:oasis:names:tc:SAML:2.0:cm:bearer" };
			var subjectConfirmationData = new SubjectConfirmationData
			{
				NotOnOrAfter = DateTime.UtcNow.Add(partnerServiceProviderConfiguration!.AssertionLifeTime),
				Recipient = ToAbsoluteUrl(GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl))
			};

			subjectConfirmationData.InResponseTo = inResponseTo;
			subjectConfirmation.SubjectConfirmationData = subjectConfirmationData;
			subject.SubjectConfirmations.Add(subjectConfirmation);

			return subject;
		}

		/// <summary>
		/// Creates the authentication statement.
		/// </summary>
		/// <returns>SAML authentication statement.</returns>
		/// <param name="sessionIndex">Session index.</param>
		/// <param name="authnContext">The authentication context class.</param>
		AuthnStatement CreateAuthenticationStatement(string sessionIndex, string? authnContext)
		{
			var authnStatement = new AuthnStatement
			{
				AuthnContext = new AuthnContext(),
				SessionIndex = sessionIndex
			};

			if (string.IsNullOrEmpty(authnContext))
			{
				if (!string.IsNullOrEmpty(partnerServiceProviderConfiguration!.AuthnContext))
				{
					authnContext = partnerServiceProviderConfiguration.AuthnContext;
				}
				else
				{
					authnContext = "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified";
				}
			}

			authnStatement.AuthnContext.AuthnContextClassRef = new AuthnContextClassRef { Uri = authnContext };

			return authnStatement;
		}

		/// <summary>
		/// Creates the SAML attribute statement.
		/// </summary>
		/// <param name="attributes">SAML attributes.</param>
		AttributeStatement CreateAttributeStatement(IList<SamlAttribute> attributes)
		{
			var attributeStatement = new AttributeStatement();

			foreach (var attribute in attributes)
			{
				attributeStatement.Attributes.Add(new AttributeListItem { SamlAttribute = attribute });
			}

			return attributeStatement;
		}

		/// <summary>
		/// Sends the SAML response to the assertion consumer service URL.
		/// </summary>
		/// <param name="samlResponseElement">SAML response element.</param>
		/// <param name="relayState">Relay state.</param>
		/// <param name="assertionConsumerServiceUrl">Assertion consumer service URL.</param>
		/// <param name="assertionConsumerServiceBinding">Assertion consumer service binding.</param>
		async Task SendSamlResponseAsync(XmlElement samlResponseElement, string? relayState,
			string? assertionConsumerServiceUrl = null, string? assertionConsumerServiceBinding = null)
		{
			logger.LogDebug("Sending the SAML response.");

			// Fire event to allow the SAML message to be modified.
			if (Events?.OnSendMessage != null)
			{
				samlResponseElement = Events.OnSendMessage(HttpContextAccessor.HttpContext!, samlResponseElement)!;
			}

			assertionConsumerServiceUrl = ToAbsoluteUrl(GetAssertionConsumerServiceUrl(assertionConsumerServiceUrl));

			// Modify the assertion consumer service URL, if necessary.
			if (Events?.OnResolveUrl != null)
			{
				assertionConsumerServiceUrl = Events.OnResolveUrl(HttpContextAccessor.HttpContext!, SamlEndpointType.AssertionConsumerService, assertionConsumerServiceUrl!);
			}

			if (assertionConsumerServiceBinding == null)
			{
				assertionConsumerServiceBinding = partnerServiceProviderConfiguration!.AssertionConsumerServiceBinding;
			}

			await SendMessageAsync(assertionConsumerServiceUrl, assertionConsumerServiceBinding, samlResponseElement, true, relayState, null, null);

			logger.LogDebug("The SAML response was successfully sent.");
		}

		/// <summary>
		/// Validates and receives a SAML authn request.
		/// </summary>
		/// <param name="authnRequestElement">Authn request element.</param>
		void ValidateAuthnRequest(XmlElement authnRequestElement)
		{
			if (!AuthnRequest.IsValid(authnRequestElement))
			{
				throw new SamlProtocolException("A SAML authn request was expected. Instead " + authnRequestElement.Name + " was received.");
			}

			ValidateXml(authnRequestElement);
		}

		/// <summary>
		/// Processes the SAML authn request.
		/// </summary>
		/// <param name="authnRequestElement">Authn request element.</param>
		/// <param name="signatureAlgorithm">The signature algorithm.</param>
		/// <param name="signature">The signature.</param>
		/// <param name="relayState">The relay state.</param>
		/// <param name="binding">SAML protocol binding.</param>
		/// <returns>SSO options.</returns>
		async Task<IdpSsoResult> ProcessAuthnRequestAsync(XmlElement authnRequestElement, string? signatureAlgorithm,
			string? signature, string? relayState, string? binding)
		{
			var idpSsoResult = new IdpSsoResult
			{
				SsoOptions = new SsoOptions()
			};

			await VerifyAuthnRequestSignatureAsync(authnRequestElement, signatureAlgorithm, signature);

			var authnRequest = new AuthnRequest(authnRequestElement);

			// Fire event to allow the SAML message to be modified.
			if (Events?.OnAuthnRequestReceived != null)
			{
				Events.OnAuthnRequestReceived(HttpContextAccessor.HttpContext!, authnRequest, relayState!);
			}

			CheckDestination(authnRequest, localIdentityProviderConfiguration!.Name, ToAbsoluteUrl(localIdentityProviderConfiguration!.SingleSignOnServiceUrl, localIdentityProviderConfiguration.ResolveToHttps));
			CheckAssertionConsumerServiceUrl(authnRequest.AssertionConsumerServiceUrl);

			// Check the protocol binding.
			// If the protocol binding isn't specified then the default assertion consumer service binding set in the partner service provider configuration will be used.
			// The SOAP binding is a special case where a secure channel is established for the artifact resolution.
			if (!string.IsNullOrEmpty(authnRequest.ProtocolBinding))
			{
				if (authnRequest.ProtocolBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST" &&
					 authnRequest.ProtocolBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact")
				{
					throw new SamlProtocolException("The authn request protocol binding " + authnRequest.ProtocolBinding + " is invalid.");
				}

				binding = authnRequest.ProtocolBinding;
			}
			else
			{
				if (binding != "urn:oasis:names:tc:SAML:2.0:bindings:SOAP")
				{
					binding = null;
				}
			}

			// Remember where we are in the conversation, so that it can continue after the single sign-on process has concluded.
			var correlationID = RandomNumber.GenerateBase64UrlEncodedRandomString(32);

			SamlState.IdentityProviderSessionState!.PendingResponseStates[correlationID] = new PendingResponseState
			{
				CorrelationID = correlationID,
				PartnerName = partnerServiceProviderConfiguration!.Name,
				Action = PendingAction.SendSamlResponse,
				RelayState = relayState,
				InResponseTo = authnRequest.ID,
				ResponseUrl = authnRequest.AssertionConsumerServiceUrl,
				ResponseBinding = binding
			};

			idpSsoResult.CorrelationID = correlationID;

			if (authnRequest.Subject != null && authnRequest.Subject.NameID != null)
			{
				idpSsoResult.SsoOptions.RequestedUserName = authnRequest.Subject.NameID.Name;
			}

			idpSsoResult.SsoOptions.ForceAuthn = authnRequest.ForceAuthn.GetValueOrDefault();
			idpSsoResult.SsoOptions.IsPassive = authnRequest.IsPassive.GetValueOrDefault();
			idpSsoResult.SsoOptions.ProviderName = authnRequest.ProviderName;

			if (authnRequest.NameIDPolicy != null)
			{
				idpSsoResult.SsoOptions.AllowCreate = authnRequest.NameIDPolicy.AllowCreate.GetValueOrDefault();
				idpSsoResult.SsoOptions.NameIDFormat = authnRequest.NameIDPolicy.Format;
				idpSsoResult.SsoOptions.SPNameQualifier = authnRequest.NameIDPolicy.SpNameQualifier;
			}

			if (authnRequest.RequestedAuthnContext != null)
			{
				// Populate the requested list of authentication contexts.
				foreach (var authenticationContext in authnRequest.RequestedAuthnContext.AuthenticationContexts)
				{
					if (authenticationContext.AuthnContextClassRef != null)
					{
						idpSsoResult.SsoOptions.RequestedAuthnContexts.Add(authenticationContext.AuthnContextClassRef.Uri);
					}
				}

				idpSsoResult.SsoOptions.RequestedAuthnContextComparison = authnRequest.RequestedAuthnContext.Comparison;
			}

			return idpSsoResult;
		}

		/// <summary>
		/// Verifies the authn request signature.
		/// </summary>
		/// <param name="authnRequestElement">XML element containing the authn request.</param>
		/// <param name="signatureAlgorithm">Signature algorithm.</param>
		/// <param name="signature">Signature.</param>
		async Task VerifyAuthnRequestSignatureAsync(XmlElement authnRequestElement, string? signatureAlgorithm, string? signature)
		{
			if (!partnerServiceProviderConfiguration!.WantAuthnRequestSigned)
			{
				return;
			}

			logger.LogDebug("Verifying the authn request signature.");

			// Without a binding signature the request must be signed with an XML signature.
			if (string.IsNullOrEmpty(signature) && !XmlSecurity.XmlSecurityUtility.IsSigned(authnRequestElement))
			{
				throw new SamlSignatureException("The authn request isn't signed.");
			}

			if (string.IsNullOrEmpty(signatureAlgorithm))
			{
				CheckDigestAndSignatureAlgorithms(authnRequestElement);
			}
			else
			{
				CheckSignatureAlgorithm(signatureAlgorithm);
			}

			// The embedded certificate is only used for an XML signature.
			var useEmbeddedCertificate = string.IsNullOrEmpty(signature)
					&& partnerServiceProviderConfiguration.UseEmbeddedCertificate;

			if (useEmbeddedCertificate)
			{
				logger.LogDebug("The embedded certificate is being used for the signature verification.");
			}

			var verified = false;

			using (var certificates = useEmbeddedCertificate ? null : await GetPartnerProviderSignatureCertificatesAsync())
			{
				if (string.IsNullOrEmpty(signature))
				{
					// XML signature.
					verified = await VerifyMessageSignatureAsync(authnRequestElement, certificates?.List);
				}
				else
				{
					// HTTP redirect binding signature.
					verified = await VerifyHttpRedirectBindingSignatureAsync(certificates?.List);
				}
			}

			if (!verified)
			{
				throw new SamlSignatureException("The authn request signature failed to verify.");
			}

			logger.LogDebug("The authn request signature verified.");
		}

		/// <summary>
		/// Checks the assertion consumer service URld.
		/// </summary>
		/// <param name="assertionConsumerServiceUrl">The assertion consumer service URL.</param>
		void CheckAssertionConsumerServiceUrl(string? assertionConsumerServiceUrl)
		{
			// Validate the assertion consumer service URL against the list of valid URLs if specified.
			if (partnerServiceProviderConfiguration!.ValidAssertionConsumerServiceUrls == null ||
				partnerServiceProviderConfiguration.ValidAssertionConsumerServiceUrls.Count == 0)
			{
				return;
			}

			if (string.IsNullOrEmpty(assertionConsumerServiceUrl))
			{
				logger.LogDebug("The authn request doesn't include an assertion consumer service URL.");
				return;
			}

			foreach (var validAssertionConsumerServiceUrl in partnerServiceProviderConfiguration.ValidAssertionConsumerServiceUrls!)
			{
				var regex = new System.Text.RegularExpressions.Regex(validAssertionConsumerServiceUrl, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

				if (regex.IsMatch(assertionConsumerServiceUrl))
				{
					return;
				}
			}

			throw new SamlProtocolException("The assertion consumer service URL is invalid.");
		}

		/// <summary>
		/// Determines whether there is an active single sign-on session that can be logged-out.
		/// </summary>
		/// <returns>True, if there is an active single sign-on session that can be logged-out.</returns>
		async Task<bool> IsPartnerServiceProviderToLogoutAsync()
		{
			foreach (var ssoSessions in SamlState.IdentityProviderSessionState!.SsoSessions.Values)
			{
				foreach (var ssoSessionState in ssoSessions)
				{
					await GetPartnerSpConfigurationAsync(ssoSessionState.PartnerName);

					if (!partnerServiceProviderConfiguration!.DisableOutboundLogout &&
						 !string.IsNullOrEmpty(partnerServiceProviderConfiguration.SingleLogoutServiceUrl))
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Determines the partner service provider to logout.
		/// </summary>
		/// <returns>Partner service provider name.</returns>
		async Task<string> GetPartnerServiceProviderToLogoutAsync()
		{
			string? partnerName = null;

			foreach (var ssoSessions in SamlState.IdentityProviderSessionState!.SsoSessions.Values)
			{
				foreach (var ssoSessionState in ssoSessions)
				{
					await GetPartnerSpConfigurationAsync(ssoSessionState.PartnerName);

					if (!partnerServiceProviderConfiguration!.DisableOutboundLogout &&
						 !string.IsNullOrEmpty(partnerServiceProviderConfiguration.SingleLogoutServiceUrl))
					{
						partnerName = ssoSessionState.PartnerName;
						break;
					}
				}
			}

			return partnerName!;
		}

		#endregion
	}
}
