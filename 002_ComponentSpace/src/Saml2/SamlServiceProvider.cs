/*
 * Implements the service-provider side of SAML 2.0 single sign-on and single logout on top of the
 * SamlProvider base class. Each public entry point follows the same order: load the persisted SAML
 * state, resolve the local SP configuration, build or receive a message, resolve the partner IdP
 * configuration from the caller or the message issuer, process the message, then save state. The
 * local and partner configuration fields and two signature flags are instance state that earlier
 * steps set and later helpers read, so the configuration lookups must run before any request
 * builder or assertion check. Pending response states in the session link each outgoing authn or
 * logout request to its later response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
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
using ComponentSpace.Saml2.XmlSecurity;
using ComponentSpace.Saml2.XmlSecurity.Encryption;
using ComponentSpace.Saml2.XmlSecurity.Signature;

namespace ComponentSpace.Saml2
{
    /// <summary>
    /// SAML service provider class.
    /// </summary>
    public class SamlServiceProvider : SamlProvider, ISamlServiceProvider
    {
        private readonly ILogger<SamlServiceProvider> logger = null;
        /// <summary>
        /// Set by GetLocalSpConfigurationAsync near the start of each public flow that sends or
        /// receives a message, and null until then; the request builders, recipient, audience and
        /// destination checks all read the SP name and ACS URL from it.
        /// </summary>
        private LocalServiceProviderConfiguration localServiceProviderConfiguration = null;
        /// <summary>
        /// Set by GetPartnerIdpConfigurationAsync or IdentifyArtifactSourceAsync and overwritten on
        /// each lookup; every helper that reads partner settings (bindings, signing, encryption,
        /// clock skew and the check toggles) assumes it has already been resolved in the current
        /// call.
        /// </summary>
        private PartnerIdentityProviderConfiguration partnerIdentityProviderConfiguration = null;

        /// <summary>
        /// Set to true by VerifySamlResponseSignatureAsync as soon as the response carries a
        /// signature, before that signature is verified. VerifySamlAssertionSignatureAsync reads it
        /// only to choose which error message to throw.
        /// </summary>
        private bool samlResponseSigned = false;
        /// <summary>
        /// Set to true only after the response signature verifies.
        /// VerifySamlAssertionSignatureAsync reads it to decide whether
        /// WantAssertionOrResponseSigned is already met, so the response must be verified before
        /// the assertion.
        /// </summary>
        private bool samlResponseSignatureVerified = false;

        /// <summary>
        /// Gets or sets the SAML service provider events.
        /// </summary>
        public ISamlServiceProviderEvents Events { get; set; } = new SamlServiceProviderEvents();

        /// <summary>
        /// Initializes a new instance of the <see cref="SamlServiceProvider"/> class.
        /// </summary>
        /// <param name="httpContextAccessor">HTTP context accessor.</param>
        /// <param name="samlConfigurationNameResolver">The optional SAML configuration name resolver.</param>
        /// <param name="samlConfigurationResolver">The SAML configuration resolver.</param>
        /// <param name="certificateManager">The certificate manager.</param>
        /// <param name="certificateLoader">The certificate loader.</param>
        /// <param name="idCache">The ID cache.</param>
        /// <param name="ssoSessionStore">The SSO session store.</param>
        /// <param name="httpPostBinding">The HTTP POST binding.</param>
        /// <param name="httpRedirectBinding">The HTTP Redirect binding.</param>
        /// <param name="httpArtifactBinding">The HTTP Artifact binding.</param>
        /// <param name="artifactCache">The artifact cache.</param>
        /// <param name="soapBinding">The SOAP binding.</param>
        /// <param name="urlUtility">The URL utility.</param>
        /// <param name="samlSchemaValidator">The SAML schema validator.</param>
        /// <param name="xmlSignature">The XML signature.</param>
        /// <param name="xmlEncryption">The XML encryption.</param>
        /// <param name="cookiePolicyOptions">The cookie policy options.</param>
        /// <param name="loggerFactory">The logger factory.</param>
        public SamlServiceProvider(
            IHttpContextAccessor httpContextAccessor,
            ISamlConfigurationNameResolver samlConfigurationNameResolver,
            ISamlConfigurationResolver samlConfigurationResolver,
            ICertificateManager certificateManager,
            ICertificateLoader certificateLoader,
            IIDCache idCache,
            ISsoSessionStore ssoSessionStore,
            IHttpPostBinding httpPostBinding,
            IHttpRedirectBinding httpRedirectBinding,
            IHttpArtifactBinding httpArtifactBinding,
            IArtifactCache artifactCache,
            ISoapBinding soapBinding,
            IUrlUtility urlUtility,
            ISamlSchemaValidator samlSchemaValidator,
            IXmlSignature xmlSignature,
            IXmlEncryption xmlEncryption,
            IOptionsMonitor<CookiePolicyOptions> cookiePolicyOptions,
            ILoggerFactory loggerFactory)
            : base(
                     httpContextAccessor,
                     samlConfigurationNameResolver,
                     samlConfigurationResolver,
                     certificateManager,
                     certificateLoader,
                     idCache,
                     ssoSessionStore,
                     httpPostBinding,
                     httpRedirectBinding,
                     httpArtifactBinding,
                     artifactCache,
                     soapBinding,
                     urlUtility,
                     samlSchemaValidator,
                     xmlSignature,
                     xmlEncryption,
                     cookiePolicyOptions,
                     loggerFactory)
        {
            // The logger comes from the same factory that is passed to the base class and is typed
            // to this class for its log category.
            this.logger = loggerFactory.CreateLogger<SamlServiceProvider>();
        }

        /// <summary>
        /// Initiates single sign-on (SSO). Sends an authentication request to the partner identity provider.
        /// </summary>
        /// <param name="partnerName">The name of the partner identity provider.</param>
        /// <param name="relayState">The relay state.</param>
        /// <param name="ssoOptions">The optional single sign-on options that override the configuration.</param>
        public async Task InitiateSsoAsync(string partnerName, string relayState, ISsoOptions ssoOptions)
        {
            try
            {
                logger.LogDebug($"Initiating SSO to the partner identity provider {partnerName}.");

                // State has to be loaded first because CreateAuthnRequestAsync writes a pending
                // response state into SamlState.ServiceProviderSessionState, and the
                // LoadSamlStateAsync override makes sure that object exists.
                await LoadSamlStateAsync();
                LogSessionState();

                // Both configurations must be resolved before the request is built, since
                // CreateAuthnRequestAsync reads the local name and ACS URL as well as the
                // partner's binding, signing and NameID settings.
                await GetLocalSpConfigurationAsync();
                await GetPartnerIdpConfigurationAsync(partnerName);

                XmlElement authnRequestElement = await CreateAuthnRequestAsync(ssoOptions);

                // Saving before sending persists the pending response state for this request's ID
                // before the IdP can answer. If the send then throws, that state is already
                // stored.
                await SaveSamlStateAsync();

                // A Destination in ssoOptions wins over the configured SSO service URL.
                // CreateAuthnRequestAsync applies the same rule to the request's Destination
                // attribute, so the target URL and the attribute agree.
                string singleSignOnServiceUrl = partnerIdentityProviderConfiguration.SingleSignOnServiceUrl;

                if (ssoOptions != null && ssoOptions.Destination != null)
                {
                    singleSignOnServiceUrl = ssoOptions.Destination;
                }

                // Send the authn request to the IdP.
                await SendAuthnRequestAsync(authnRequestElement, relayState, ToAbsoluteUrl(singleSignOnServiceUrl));

                // Observers are notified only after SendAuthnRequestAsync completes without
                // throwing.
                SamlSubject.OnAuthnRequestSent(partnerName, authnRequestElement, relayState);

                LogSessionState();

                logger.LogDebug($"Initiation of SSO to the partner identity provider {partnerName} has completed successfully.");
            }
            catch (Exception exception)
            {
                // Failures are logged under event ID 100 and rethrown with a bare throw, so
                // callers see the original exception type and stack.
                logger.LogError(new EventId(100), exception, $"Initiation of SSO to the partner identity provider {partnerName} has failed.");

                throw;
            }
        }

        /// <summary>
        /// Receives single sign-on (SSO).
        /// </summary>
        public async Task<ISpSsoResult> ReceiveSsoAsync()
        {
            try
            {
                logger.LogDebug($"Receiving an SSO response from a partner identity provider.");

                // The SP-specific session state is guaranteed non-null after this load.
                // CheckInResponseTo and ProcessSamlAssertion read and change it without a null
                // check.
                await LoadSamlStateAsync();
                LogSessionState();

                // Only the local configuration can be resolved here. The partner is unknown until
                // the response's Issuer has been read.
                await GetLocalSpConfigurationAsync();

                // ReceiveMessageAsync returns the message together with its relay state.
                // CreateDocument produces an XmlDocument whose root element is taken as the SAML
                // response.
                ReceiveResult receiveResult = await ReceiveMessageAsync();
                XmlDocument samlResponseDocument = receiveResult.Message.CreateDocument();
                XmlElement samlResponseElement = samlResponseDocument.DocumentElement;

                // The OnReceiveMessage hook may return a different element, and validation, issuer
                // lookup and all later processing use whatever it returns.
                if (Events?.OnReceiveMessage != null)
                {
                    samlResponseElement = Events.OnReceiveMessage(HttpContextAccessor.HttpContext, samlResponseElement);
                }

                // Checking the message type and schema before the issuer lookup rejects a
                // non-Response message before any partner configuration is resolved.
                ValidateSamlResponse(samlResponseElement);

                // The name resolver maps the Issuer value to a configured partner name.
                // GetPartnerIdpConfigurationAsync then throws SamlConfigurationException if no
                // configuration exists under that name.
                string partnerName = await GetPartnerIdpConfigurationNameAsync(GetIssuerName(samlResponseElement));

                await GetPartnerIdpConfigurationAsync(partnerName);

                SamlSubject.OnSamlResponseReceived(partnerName, samlResponseElement, receiveResult.RelayState);

                // Signature, destination, InResponseTo, status, decryption, assertion checks and
                // SSO session creation all happen inside ProcessSamlResponseAsync. Any failure
                // throws before SaveSamlStateAsync, so its session changes are not persisted.
                SpSsoResult ssoResult = await ProcessSamlResponseAsync(samlResponseElement, receiveResult.RelayState);
                // PartnerName is taken from the resolved configuration, not from the name the
                // resolver returned.
                ssoResult.PartnerName = partnerIdentityProviderConfiguration.Name;
                ssoResult.RelayState = receiveResult.RelayState;

                await SaveSamlStateAsync();

                LogSessionState();

                logger.LogDebug($"An SSO response from the partner identity provider {partnerName} has been successfully received.");

                return ssoResult;
            }
            catch (Exception exception)
            {
                logger.LogError(new EventId(100), exception, $"Receiving an SSO response from a partner identity provider has failed.");

                throw;
            }
        }

        /// <summary>
        /// Initiates single logout (SLO).
        /// </summary>
        /// <param name="partnerName">The optional name of the partner identity provider.</param>
        /// <param name="logoutReason">The optional logout reason.</param>
        /// <param name="relayState">The optional relay state.</param>
        public async Task InitiateSloAsync(string partnerName, string logoutReason, string relayState)
        {
            try
            {
                logger.LogDebug($"Initiating SLO to the partner identity provider" + (String.IsNullOrEmpty(partnerName) ? "." : $" {partnerName}."));

                await LoadSamlStateAsync();
                LogSessionState();

                await GetLocalSpConfigurationAsync();

                // When no partner is named and exactly one SSO session exists, the partner name
                // comes from the first element of that single entry. For example, a user signed in
                // only to one IdP can log out with a null partnerName; with zero or two sessions
                // the empty name goes on to GetPartnerIdpConfigurationAsync unchanged.
                if (String.IsNullOrEmpty(partnerName) && SamlState.ServiceProviderSessionState.SsoSessions.Count == 1)
                {
                    // Default to the single partner identity provider session for a desktop app or if the caller doesn't know the partner name.
                    var ssoSessionStateList = SamlState.ServiceProviderSessionState.SsoSessions.Values.GetEnumerator();
                    ssoSessionStateList.MoveNext();
                    partnerName = ssoSessionStateList.Current[0].PartnerName;
                }

                await GetPartnerIdpConfigurationAsync(partnerName);

                // DisableOutboundLogout blocks SP-initiated logout to this partner before any
                // request is built or any state is saved.
                if (partnerIdentityProviderConfiguration.DisableOutboundLogout)
                {
                    throw new SamlProtocolException($"Logout to the partner identity provider {partnerName} is disabled.");
                }

                // The logout request is created before SaveSamlStateAsync, so any session changes
                // made while it is built are persisted before the request leaves.
                XmlElement logoutRequestElement = await CreateLogoutRequestAsync(logoutReason);

                await SaveSamlStateAsync();

                await SendLogoutRequestAsync(logoutRequestElement, relayState);

                SamlSubject.OnLogoutRequestSent(partnerName, logoutRequestElement, relayState);

                LogSessionState();

                logger.LogDebug($"Initiation of SLO to the partner identity provider {partnerName} has completed successfully.");
            }
            catch (Exception exception)
            {
                // Logout failures use event ID 101, which keeps them apart from SSO failures (100)
                // in the logs.
                logger.LogError(new EventId(101), exception, $"Initiation of SLO to the partner identity provider {partnerName} has failed.");

                throw;
            }
        }

        /// <summary>
        /// Receives single logout (SLO).
        /// </summary>
        public async Task<ISloResult> ReceiveSloAsync()
        {
            // The result is created outside the try so it can be returned after the try/catch. It
            // is filled in step by step as the message is identified.
            var sloResult = new SloResult();

            try
            {
                logger.LogDebug($"Receiving an SLO message from a partner identity provider.");

                await LoadSamlStateAsync();
                LogSessionState();

                await GetLocalSpConfigurationAsync();

                ReceiveResult receiveResult = await ReceiveMessageAsync();
                XmlDocument samlMessageDocument = receiveResult.Message.CreateDocument();
                XmlElement samlMessageElement = samlMessageDocument.DocumentElement;

                if (Events?.OnReceiveMessage != null)
                {
                    samlMessageElement = Events.OnReceiveMessage(HttpContextAccessor.HttpContext, samlMessageElement);
                }

                // Only schema validation happens here. Whether the message is a logout request or
                // a logout response is decided after the partner has been resolved.
                ValidateXml(samlMessageElement);

                // PartnerName is stored on the result before the configuration lookup, so the log
                // and exception messages below can name the partner.
                sloResult.PartnerName = await GetPartnerIdpConfigurationNameAsync(GetIssuerName(samlMessageElement));
                sloResult.RelayState = receiveResult.RelayState;

                await GetPartnerIdpConfigurationAsync(sloResult.PartnerName);

                // A logout request is tested first and a logout response second. Any other SAML
                // message is rejected with a protocol exception that names the element received.
                if (LogoutRequest.IsValid(samlMessageElement))
                {
                    logger.LogDebug($"An SLO request has been received from the partner identity provider {sloResult.PartnerName}.");

                    // DisableInboundLogout rejects IdP-initiated logout requests only. Logout
                    // responses to SP-initiated logout still pass through the else branch.
                    if (partnerIdentityProviderConfiguration.DisableInboundLogout)
                    {
                        throw new SamlProtocolException($"Logout to the partner identity provider {sloResult.PartnerName} is disabled.");
                    }

                    // The correlation ID that ProcessLogoutRequestAsync returns identifies the
                    // pending logout response that SendSloAsync sends later. HasCompleted stays
                    // false in this branch, because the response has not been sent yet.
                    SamlSubject.OnLogoutRequestReceived(sloResult.PartnerName, samlMessageElement, receiveResult.RelayState);

                    (sloResult.CorrelationID, sloResult.LogoutReason) = await ProcessLogoutRequestAsync(
                        samlMessageElement, receiveResult.SignatureAlgorithm, receiveResult.Signature, receiveResult.RelayState, receiveResult.Binding);
                }
                else
                if (LogoutResponse.IsValid(samlMessageElement))
                {
                    logger.LogDebug($"An SLO response has been received from the partner identity provider {sloResult.PartnerName}.");

                    // A logout response finishes an SP-initiated logout, so the result is marked
                    // both as a response and as completed.
                    sloResult.IsResponse = true;
                    sloResult.HasCompleted = true;

                    SamlSubject.OnLogoutResponseReceived(sloResult.PartnerName, samlMessageElement, receiveResult.RelayState);

                    await ProcessLogoutResponseAsync(samlMessageElement, receiveResult.SignatureAlgorithm, receiveResult.Signature, receiveResult.RelayState);
                }
                else
                {
                    throw new SamlProtocolException($"A SAML logout message was expected. Instead {samlMessageElement.Name} was received.");
                }

                // State is saved only when the message was processed without an exception. Any
                // throw above skips the save.
                await SaveSamlStateAsync();

                LogSessionState();

                logger.LogDebug($"An SLO message from the partner identity provider {sloResult.PartnerName} has been successfully received.");
            }
            catch (Exception exception)
            {
                logger.LogError(new EventId(101), exception, $"Receiving an SLO message from a partner identity provider has failed.");

                throw;
            }

            return sloResult;
        }

        /// <summary>
        /// Sends single logout (SLO) to the partner identity provider.
        /// </summary>
        /// <param name="errorMessage">An optional error message for the logout response.</param>
        /// <param name="correlationID">An optional correlation ID for the pending response.</param>
        public async Task SendSloAsync(string errorMessage, string correlationID)
        {
            try
            {
                logger.LogDebug($"Sending an SLO message to a partner identity provider.");

                await LoadSamlStateAsync();
                LogSessionState();

                await GetLocalSpConfigurationAsync();

                PendingResponseState pendingResponseState;

                // With a correlation ID, the pending state is looked up directly by that ID.
                // Without one, the lookup is by the SendLogoutResponse action, with inResponseTo
                // passed as null.
                if (correlationID != null)
                {
                    pendingResponseState = SamlState.ServiceProviderSessionState.GetPendingResponseState(correlationID);
                }
                else
                {
                    pendingResponseState = SamlState.ServiceProviderSessionState.GetPendingResponseState(
                        PendingAction.SendLogoutResponse, inResponseTo: null);
                }

                // No pending state means there was no earlier logout request to answer, or its
                // response was already sent and removed.
                if (pendingResponseState == null)
                {
                    throw new SamlProtocolException("There is no pending SLO response to send.");
                }

                // The pending state is removed before sending, so a second call with the same
                // correlation ID finds nothing and throws. If sending fails, the exception skips
                // SaveSamlStateAsync and the removal is not persisted.
                SamlState.ServiceProviderSessionState.PendingResponseStates.Remove(pendingResponseState.CorrelationID);

                // The partner comes from the pending state, because this flow reads no inbound
                // message that could name it.
                await GetPartnerIdpConfigurationAsync(pendingResponseState.PartnerName);

                // InResponseTo from the pending state ties this response to the ID of the original
                // logout request. errorMessage, when supplied, is passed on to the response
                // creation.
                XmlElement logoutResponseElement = await CreateLogoutResponseAsync(errorMessage, pendingResponseState.InResponseTo);

                await SendLogoutResponseAsync(logoutResponseElement, pendingResponseState.RelayState);

                SamlSubject.OnLogoutResponseSent(partnerIdentityProviderConfiguration.Name, logoutResponseElement, relayState: null);

                await SaveSamlStateAsync();

                LogSessionState();

                logger.LogDebug($"An SLO message has been successfully sent to the partner identity provider {pendingResponseState.PartnerName}.");
            }
            catch (Exception exception)
            {
                logger.LogError(new EventId(101), exception, $"Sending an SLO message to the partner identity provider has failed.");

                throw;
            }
        }

        /// <summary>
        /// Gets the status of the single sign-on.
        /// </summary>
        public override async Task<ISsoStatus> GetStatusAsync()
        {
            // Only state is loaded and no configuration is resolved, so SpSsoStatus is given the
            // configuration resolver together with the SAML state.
            await LoadSamlStateAsync();

            return new SpSsoStatus(SamlConfigurationResolver, SamlState);
        }

        /// <summary>
        /// Clears the session.
        /// </summary>
        /// <param name="partnerName">The optional name of the partner identity provider.</param>
        public override async Task ClearSessionAsync(string partnerName = null)
        {
            await LoadSamlStateAsync();

            // A null or empty name drops the whole SP session state, and the next
            // LoadSamlStateAsync replaces it with an empty one. A name removes only that partner's
            // SSO session, and the null-conditional call skips it when no SP state is present.
            if (String.IsNullOrEmpty(partnerName))
            {
                SamlState.ServiceProviderSessionState = null;
            }
            else
            {
                SamlState.ServiceProviderSessionState?.RemoveSsoSessionState(partnerName);
            }

            await SaveSamlStateAsync();

            logger.LogDebug("The SAML configuration state has been cleared.");
        }

        /// <summary>
        /// Resolves an artifact request from the partner identity provider.
        /// </summary>
        public override async Task ResolveArtifactAsync()
        {
            try
            {
                logger.LogDebug($"Receiving an artifact resolve request from a partner identity provider.");

                await LoadSamlStateAsync();
                LogSessionState();

                await GetLocalSpConfigurationAsync();

                // Artifact resolve requests arrive over SOAP, so the SOAP binding reads the
                // request directly instead of ReceiveMessageAsync.
                ReceiveResult receiveResult = await SoapBinding.ReceiveRequestAsync();

                XmlDocument artifactResolveDocument = receiveResult.Message.CreateDocument();
                XmlElement artifactResolveElement = artifactResolveDocument.DocumentElement;

                if (Events?.OnReceiveMessage != null)
                {
                    artifactResolveElement = Events.OnReceiveMessage(HttpContextAccessor.HttpContext, artifactResolveElement);
                }

                // The message is validated before its issuer is used to choose the partner
                // configuration.
                ValidateArtifactResolve(artifactResolveElement);

                string partnerName = await GetPartnerIdpConfigurationNameAsync(GetIssuerName(artifactResolveElement));

                await GetPartnerIdpConfigurationAsync(partnerName);

                // The partner configuration must be resolved first, because
                // ProcessArtifactResolveAsync works through the PartnerProviderConfiguration
                // override. The success log after it reports that the artifact response was sent.
                await ProcessArtifactResolveAsync(artifactResolveElement);

                await SaveSamlStateAsync();

                LogSessionState();

                logger.LogDebug($"An artifact response has been sent to the partner identity provider {partnerName}.");
            }
            catch (Exception exception)
            {
                logger.LogError(new EventId(100), exception, $"Resolving an artifact from a partner identity provider has failed.");

                throw;
            }
        }

        /// <summary>
        /// Loads the SAML state.
        /// </summary>
        internal override async Task LoadSamlStateAsync()
        {
            await base.LoadSamlStateAsync();

            // After loading, ServiceProviderSessionState is never null, which lets the flows above
            // index into it directly. A null left by ClearSessionAsync is replaced here on the
            // next load.
            if (SamlState.ServiceProviderSessionState == null)
            {
                SamlState.ServiceProviderSessionState = new ServiceProviderSessionState();
            }
        }

        /// <summary>
        /// Gets the local provider configuration.
        /// </summary>
        internal override LocalProviderConfiguration LocalProviderConfiguration
        {
            get
            {
                // Returns null until GetLocalSpConfigurationAsync has run. Base-class helpers read
                // the local settings through this property.
                return localServiceProviderConfiguration;
            }
        }

        /// <summary>
        /// Gets the partner provider configuration.
        /// </summary>
        internal override PartnerProviderConfiguration PartnerProviderConfiguration
        {
            get
            {
                // Returns whichever partner configuration was resolved last, including one chosen
                // by IdentifyArtifactSourceAsync from an artifact.
                return partnerIdentityProviderConfiguration;
            }
        }

        /// <summary>
        /// Gets the provider session state.
        /// </summary>
        internal override ProviderSessionState ProviderSessionState
        {
            get
            {
                // Points base-class session logic at the SP part of the shared SAML state.
                return SamlState.ServiceProviderSessionState;
            }
        }

        /// <summary>
        /// Gets the provider events.
        /// </summary>
        internal override ISamlProviderEvents ProviderEvents
        {
            get
            {
                // Base-class code raises shared events through the same Events instance that
                // callers set on this class.
                return Events;
            }
        }

        /// <summary>
        /// Gets the SAML provider's signature certificates.
        /// </summary>
        internal async override Task<DisposableList<X509Certificate2>> GetLocalProviderSignatureCertificatesAsync()
        {
            // Both the local and the partner configuration are passed to the certificate manager.
            // Each certificate getter here turns a null or empty result into
            // SamlConfigurationException, so callers can index List[0] without a check and dispose
            // the list with a using block.
            var x509Certificates = await CertificateManager.GetLocalServiceProviderSignatureCertificatesAsync(localServiceProviderConfiguration, partnerIdentityProviderConfiguration);

            if (x509Certificates == null || x509Certificates.Count == 0)
            {
                throw new SamlConfigurationException("A valid X.509 signature certificate for the local service provider hasn't been configured.");
            }

            return new DisposableList<X509Certificate2>(x509Certificates);
        }

        /// <summary>
        /// Gets the partner identity provider's signature certificates.
        /// </summary>
        internal async override Task<DisposableList<X509Certificate2>> GetPartnerProviderSignatureCertificatesAsync()
        {
            // Partner signature certificates depend only on the partner configuration. They are
            // loaded only when UseEmbeddedCertificate is off.
            var x509Certificates = await CertificateManager.GetPartnerIdentityProviderSignatureCertificatesAsync(partnerIdentityProviderConfiguration);

            if (x509Certificates == null || x509Certificates.Count == 0)
            {
                throw new SamlConfigurationException($"A valid X.509 signature certificate for the partner identity provider {partnerIdentityProviderConfiguration.Name} hasn't been configured.");
            }

            return new DisposableList<X509Certificate2>(x509Certificates);
        }

        /// <summary>
        /// Gets the partner identity provider's encryption certificates.
        /// </summary>
        internal async override Task<DisposableList<X509Certificate2>> GetPartnerProviderEncryptionCertificatesAsync()
        {
            // The same rule applies here: a null or empty list is a configuration error naming the
            // partner.
            var x509Certificates = await CertificateManager.GetPartnerIdentityProviderEncryptionCertificatesAsync(partnerIdentityProviderConfiguration);

            if (x509Certificates == null || x509Certificates.Count == 0)
            {
                throw new SamlConfigurationException($"A valid X.509 encryption certificate for the partner identity provider {partnerIdentityProviderConfiguration.Name} hasn't been configured.");
            }

            return new DisposableList<X509Certificate2>(x509Certificates);
        }

        /// <summary>
        /// Identify artifact source (i.e. determine the partner identity provider).
        /// </summary>
        /// <param name="httpArtifact">The HTTP artifact.</param>
        internal async override Task IdentifyArtifactSourceAsync(HttpArtifactType4 httpArtifact)
        {
            // Every configured partner name for the current configuration is turned into a source
            // ID and compared byte for byte with the artifact's SourceID, and the first match
            // becomes the partner configuration.
            IList<string> partnerNames = await SamlConfigurationResolver.GetPartnerIdentityProviderNamesAsync(GetConfigurationName());

            foreach (var partnerName in partnerNames)
            {
                // For example, with partners A and B, CreateSourceId(A) is compared first; if it
                // differs, B is tried; if neither matches, the loop ends and the final exception
                // is thrown.
                if (HttpArtifactType4.CreateSourceId(partnerName).SequenceEqual(httpArtifact.SourceID))
                {
                    partnerIdentityProviderConfiguration = await SamlConfigurationResolver.GetPartnerIdentityProviderConfigurationAsync(GetConfigurationName(), partnerName);

                    if (partnerIdentityProviderConfiguration == null)
                    {
                        // A name the resolver lists but cannot return a configuration for is
                        // reported separately from a source ID that matches no partner.
                        throw new SamlConfigurationException($"The partner identity provider {partnerName} is not configured.");
                    }

                    return;
                }
            }

            throw new SamlConfigurationException("A partner identity provider couldn't be determined from the HTTP artifact source ID.");
        }

        /// <summary>
        /// Gets the SAML service provider's encryption certificates.
        /// </summary>
        private async Task<DisposableList<X509Certificate2>> GetLocalServiceProviderEncryptionCertificatesAsync()
        {
            // Called once for each encrypted assertion or encrypted Name ID. The callers try every
            // returned certificate in turn until one decrypts.
            var x509Certificates = await CertificateManager.GetLocalServiceProviderEncryptionCertificatesAsync(localServiceProviderConfiguration, partnerIdentityProviderConfiguration);

            if (x509Certificates == null || x509Certificates.Count == 0)
            {
                throw new SamlConfigurationException("A valid X.509 encryption certificate for the local service provider hasn't been configured.");
            }

            return new DisposableList<X509Certificate2>(x509Certificates);
        }

        /// <summary>
        /// Gets the local service provider configuration.
        /// </summary>
        async Task GetLocalSpConfigurationAsync()
        {
            // GetConfigurationName selects which configuration set is read. A null result stops
            // the flow with a configuration exception.
            localServiceProviderConfiguration = await SamlConfigurationResolver.GetLocalServiceProviderConfigurationAsync(GetConfigurationName());

            if (localServiceProviderConfiguration == null)
            {
                throw new SamlConfigurationException("The local service provider is not configured.");
            }
        }

        /// <summary>
        /// Gets the partner identity provider's configuration name.
        /// </summary>
        /// <param name="issuerName">The issuer name.</param>
        async Task<string> GetPartnerIdpConfigurationNameAsync(string issuerName)
        {
            // Maps the Issuer value of an inbound message to a partner name. The result is not
            // checked here; GetPartnerIdpConfigurationAsync throws if it matches no configuration.
            return await SamlConfigurationNameResolver.GetPartnerIdentityProviderNameAsync(GetConfigurationName(), issuerName);
        }

        /// <summary>
        /// Gets the partner identity provider's configuration.
        /// </summary>
        /// <param name="partnerName">The partner name.</param>
        async Task GetPartnerIdpConfigurationAsync(string partnerName)
        {
            // Overwrites the shared partner field, and every later helper in the same call uses
            // this configuration.
            partnerIdentityProviderConfiguration = await SamlConfigurationResolver.GetPartnerIdentityProviderConfigurationAsync(GetConfigurationName(), partnerName);

            if (partnerIdentityProviderConfiguration == null)
            {
                throw new SamlConfigurationException($"The partner identity provider {partnerName} is not configured.");
            }
        }

        /// <summary>
        /// Creates an authn request to send to the partner identity provider. The request is configured
        /// according to the SAML configuration and single sign-on options.
        /// </summary>
        /// <param name="ssoOptions">The optional single sign-on options that override the configuration.</param>
        private async Task<XmlElement> CreateAuthnRequestAsync(ISsoOptions ssoOptions)
        {
            logger.LogDebug($"Constructing an authn request.");

            // The defaults are ForceAuthn, provider name and NameID format and qualifier from the
            // partner configuration, IsPassive false and AllowCreate true.
            string requestedUserName = null;
            bool forceAuthn = partnerIdentityProviderConfiguration.ForceAuthn;
            bool isPassive = false;
            bool allowCreate = true;
            string providerName = partnerIdentityProviderConfiguration.ProviderName;
            string nameIDFormat = partnerIdentityProviderConfiguration.NameIDFormat;
            string nameIDQualifier = partnerIdentityProviderConfiguration.NameIDQualifier;
            Scoping scoping = null;
            string destination = null;

            // With options, the Boolean settings are copied without condition, while the string
            // settings override only when non-null. For example, options with a null ProviderName
            // keep the configured name, but options with ForceAuthn false replace a configured
            // true.
            if (ssoOptions != null)
            {
                requestedUserName = ssoOptions.RequestedUserName;
                forceAuthn = ssoOptions.ForceAuthn;
                isPassive = ssoOptions.IsPassive;
                allowCreate = ssoOptions.AllowCreate;

                if (ssoOptions.ProviderName != null)
                {
                    providerName = ssoOptions.ProviderName;
                }

                if (ssoOptions.NameIDFormat != null)
                {
                    nameIDFormat = ssoOptions.NameIDFormat;
                }

                // SPNameQualifier from the options replaces the qualifier used both in
                // NameIDPolicy and in the NameID of a requested subject.
                if (ssoOptions.SPNameQualifier != null)
                {
                    nameIDQualifier = ssoOptions.SPNameQualifier;
                }

                // A Scoping element is added only when at least one trusted IdP is listed. Each
                // entry becomes an IdpEntry with its provider ID and name.
                if (ssoOptions.TrustedIdentityProviders != null && ssoOptions.TrustedIdentityProviders.Count > 0)
                {
                    scoping = new Scoping
                    {
                        IdpList = new IdpList()
                    };

                    foreach (var trustedIdentityProvider in ssoOptions.TrustedIdentityProviders)
                    {
                        scoping.IdpList.IdpEntries.Add(new IdpEntry
                        {
                            ProviderID = trustedIdentityProvider.ProviderID,
                            Name = trustedIdentityProvider.Name
                        });
                    }
                }

                // Destination stays null without options, so the request falls back to the
                // configured SSO service URL below.
                destination = ssoOptions.Destination;
            }

            // The Issuer combines the local SP name with the partner's issuer format and
            // qualifier. ProtocolBinding asks the IdP to return the response over the configured
            // ACS binding.
            AuthnRequest authnRequest = new AuthnRequest()
            {
                ForceAuthn = forceAuthn,
                IsPassive = isPassive,
                Destination = ToAbsoluteUrl(destination ?? partnerIdentityProviderConfiguration.SingleSignOnServiceUrl),
                Issuer = new Issuer
                {
                    Name = localServiceProviderConfiguration.Name,
                    Format = partnerIdentityProviderConfiguration.IssuerFormat,
                    NameQualifier = partnerIdentityProviderConfiguration.IssuerQualifier
                },
                NameIDPolicy = new NameIDPolicy(nameIDFormat, nameIDQualifier, allowCreate),
                ProtocolBinding = partnerIdentityProviderConfiguration.AssertionConsumerServiceBinding,
                ProviderName = providerName,
                Scoping = scoping
            };

            // A Subject is added only when a user name is requested, and its NameID uses the same
            // format and qualifier as the NameIDPolicy.
            if (!String.IsNullOrEmpty(requestedUserName))
            {
                authnRequest.Subject = new Subject
                {
                    NameID = new NameID()
                    {
                        Name = requestedUserName,
                        Format = nameIDFormat,
                        NameQualifier = nameIDQualifier
                    }
                };
            }

            // Without a configured ACS URL the attribute is left out. Otherwise the URL is made
            // absolute, using HTTPS when ResolveToHttps is set, the same way the destination and
            // recipient checks build it.
            if (String.IsNullOrEmpty(localServiceProviderConfiguration.AssertionConsumerServiceUrl))
            {
                logger.LogDebug($"An assertion consumer service URL hasn't been configured and won't be included in the authn request.");
            }
            else
            {
                authnRequest.AssertionConsumerServiceUrl = ToAbsoluteUrl(localServiceProviderConfiguration.AssertionConsumerServiceUrl, localServiceProviderConfiguration.ResolveToHttps);
            }

            // Requested authn contexts come from the options or else from the configuration. A
            // null result means no RequestedAuthnContext element is added.
            RequestedAuthnContext requestedAuthnContext = CreateRequestedAuthnContext(ssoOptions);

            if (requestedAuthnContext != null)
            {
                authnRequest.RequestedAuthnContext = requestedAuthnContext;
            }

            // The hook runs before the pending state is recorded, so if it returns a different
            // request or changes its ID, the stored InResponseTo follows the returned request.
            if (Events?.OnAuthnRequestCreated != null)
            {
                authnRequest = Events.OnAuthnRequestCreated(HttpContextAccessor.HttpContext, authnRequest);
            }

            // Create a pending response state to be associated with this request and its SAML response.
            string correlationID = RandomNumber.GenerateBase64UrlEncodedRandomString(32);

            // The pending state, keyed by a fresh random correlation ID, records the request ID.
            // CheckInResponseTo later finds it by the ReceiveSamlResponse action and that ID and
            // removes it, so each request accepts a single response.
            SamlState.ServiceProviderSessionState.PendingResponseStates[correlationID] = new PendingResponseState
            {
                CorrelationID = correlationID,
                PartnerName = partnerIdentityProviderConfiguration.Name,
                Action = PendingAction.ReceiveSamlResponse,
                InResponseTo = authnRequest.ID
            };

            // The request is serialized only after the pending state is recorded, and signing
            // works on this XML element, not on the AuthnRequest object.
            XmlElement authnRequestElement = authnRequest.ToXml();

            // An embedded XML signature is used for every binding except HTTP-Redirect. For
            // HTTP-Redirect, SendAuthnRequestAsync hands the key to the binding instead, so
            // exactly one of the two paths signs when SignAuthnRequest is set.
            if (partnerIdentityProviderConfiguration.SingleSignOnServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" &&
                partnerIdentityProviderConfiguration.SignAuthnRequest)
            {
                logger.LogDebug($"Signing the authn request.");

                using (var x509Certificates = await GetLocalProviderSignatureCertificatesAsync())
                {
                    // Only the first certificate signs. The getter throws on an empty list, so
                    // index 0 always exists, and the using blocks dispose the certificates and the
                    // key.
                    X509Certificate2 x509Certificate = x509Certificates.List[0];

                    using (var privateKey = x509Certificate.GetPrivateAsymmetricAlgorithm())
                    {
                        // Ensure the Issuer element's Format and Qualifier attribute values are included.
                        string inclusivePrefixes = "#default samlp saml ds xs xsi";

                        // The signature uses the partner's configured digest and signature
                        // algorithms, and the signing certificate is passed along with its private
                        // key.
                        GenerateXmlSignature(authnRequestElement, privateKey, partnerIdentityProviderConfiguration.DigestAlgorithm, partnerIdentityProviderConfiguration.SignatureAlgorithm, inclusivePrefixes, x509Certificate);
                    }
                }
            }

            // The IsEnabled guard avoids building the OuterXml string when debug logging is off.
            if (logger.IsEnabled(LogLevel.Debug))
            {
                logger.LogDebug($"Authn request: {authnRequestElement.OuterXml}");
            }

            return authnRequestElement;
        }

        /// <summary>
        /// Creates a requested authn context.
        /// </summary>
        /// <param name="ssoOptions">The optional single sign-on options that override the configuration.</param>
        private RequestedAuthnContext CreateRequestedAuthnContext(ISsoOptions ssoOptions)
        {
            IList<string> authnContexts = null;
            string authnContextComparison = null;

            // Options supply the contexts and the comparison first, and each falls back to the
            // configuration on its own. For example, options with one context and no comparison
            // yield that context with the configured comparison.
            if (ssoOptions != null)
            {
                authnContexts = ssoOptions.RequestedAuthnContexts;
                authnContextComparison = ssoOptions.RequestedAuthnContextComparison;
            }
            
            if (authnContexts == null || authnContexts.Count == 0)
            {
                authnContexts = partnerIdentityProviderConfiguration.RequestedAuthnContexts;
            }

            if (String.IsNullOrEmpty(authnContextComparison))
            {
                authnContextComparison = partnerIdentityProviderConfiguration.RequestedAuthnContextComparison;
            }

            // If neither source lists a context, null is returned and no element is added, even
            // when a comparison is configured.
            if (authnContexts == null || authnContexts.Count == 0)
            {
                return null;
            }

            RequestedAuthnContext requestedAuthnContext = new RequestedAuthnContext();

            foreach (string authnContext in authnContexts)
            {
                // Each URI becomes an AuthnContextClassRef entry, in list order.
                requestedAuthnContext.AuthenticationContexts.Add(new AuthnContextListItem(new AuthnContextClassRef { Uri = authnContext }));
            }

            requestedAuthnContext.Comparison = authnContextComparison;

            return requestedAuthnContext;
        }

        /// <summary>
        /// Sends the SAML authn request to the partner identity provider.
        /// </summary>
        /// <param name="authnRequestElement">The authn request.</param>
        /// <param name="relayState">The optional relay state.</param>
        /// <param name="singleSignOnServiceUrl">The single sign-on service URL. It overrides the configuration.</param>
        private async Task SendAuthnRequestAsync(XmlElement authnRequestElement, string relayState, string singleSignOnServiceUrl)
        {
            logger.LogDebug($"Sending the SAML authn request.");

            // OnSendMessage may return a different element, and it runs after any embedded
            // signature was added in CreateAuthnRequestAsync.
            if (Events?.OnSendMessage != null)
            {
                authnRequestElement = Events.OnSendMessage(HttpContextAccessor.HttpContext, authnRequestElement);
            }

            // Callers normally pass an absolute URL. An empty one falls back to the configured SSO
            // URL before OnResolveUrl gets a chance to rewrite it.
            if (string.IsNullOrEmpty(singleSignOnServiceUrl))
            {
                singleSignOnServiceUrl = ToAbsoluteUrl(partnerIdentityProviderConfiguration.SingleSignOnServiceUrl);
            }

            if (Events?.OnResolveUrl != null)
            {
                singleSignOnServiceUrl = Events.OnResolveUrl(
                    HttpContextAccessor.HttpContext, SamlEndpointType.SingleSignOnService, singleSignOnServiceUrl);
            }

            // This check follows OnResolveUrl, so a hook that returns an empty URL also fails
            // here.
            if (String.IsNullOrEmpty(singleSignOnServiceUrl))
            {
                throw new SamlConfigurationException($"An SSO service URL for the partner identity provider hasn't been configured.");
            }

            DisposableList<X509Certificate2> x509Certificates;

            // A signing key is loaded here only for HTTP-Redirect with SignAuthnRequest, because
            // that binding signs the encoded query string rather than the XML.
            if (partnerIdentityProviderConfiguration.SignAuthnRequest &&
                partnerIdentityProviderConfiguration.SingleSignOnServiceBinding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
            {
                x509Certificates = await GetLocalProviderSignatureCertificatesAsync();
            }
            else
            {
                x509Certificates = null;
            }

            // A using statement over a null variable disposes nothing. With the null-conditional
            // access the private key is also null, and SendMessageAsync receives no key for the
            // other bindings.
            using (x509Certificates)
            {
                using (var privateKey = x509Certificates?.List[0].GetPrivateAsymmetricAlgorithm())
                {
                    await SendMessageAsync(singleSignOnServiceUrl, partnerIdentityProviderConfiguration.SingleSignOnServiceBinding,
                         authnRequestElement, isResponse: false, relayState, privateKey, partnerIdentityProviderConfiguration.SignatureAlgorithm);
                }
            }
        }

        /// <summary>
        /// Validates the SAML response.
        /// </summary>
        /// <param name="samlResponseElement">The SAML response.</param>
        private void ValidateSamlResponse(XmlElement samlResponseElement)
        {
            // The element type is checked before schema validation, so a wrong message type gets a
            // specific error that names the element received.
            if (!SamlResponse.IsValid(samlResponseElement))
            {
                throw new SamlProtocolException($"A SAML response was expected. Instead {samlResponseElement.Name} was received.");
            }

            ValidateXml(samlResponseElement);
        }

        /// <summary>
        /// Processes the SAML response.
        /// </summary>
        /// <param name="samlResponseElement">The SAML response.</param>
        /// <param name="relayState">The relay state that was supplied in the request message. It will be supplied unchanged in the response message.</param>
        /// <returns>An SP SSO result.</returns>
        private async Task<SpSsoResult> ProcessSamlResponseAsync(XmlElement samlResponseElement, string relayState)
        {
            // The response signature is verified first because it sets the two flags that
            // VerifySamlAssertionSignatureAsync reads later, inside GetSamlAssertionAsync.
            await VerifySamlResponseSignatureAsync(samlResponseElement);

            var samlResponse = new SamlResponse(samlResponseElement);

            // The hook only observes the parsed response; its return value is not used.
            if (Events?.OnSamlResponseReceived != null)
            {
                Events.OnSamlResponseReceived(HttpContextAccessor.HttpContext, samlResponse, relayState);
            }

            // The Destination is compared against the local SP name and the absolute ACS URL,
            // built the same way as in the authn request.
            CheckDestination(samlResponse, localServiceProviderConfiguration.Name, ToAbsoluteUrl(localServiceProviderConfiguration.AssertionConsumerServiceUrl, localServiceProviderConfiguration.ResolveToHttps));
            // InResponseTo is checked before the status. A matched pending state is removed in
            // memory even when the status turns out to be an error, though that error throws and
            // skips the save.
            bool isInResponseTo = CheckInResponseTo(samlResponse);

            if (!samlResponse.IsSuccess())
            {
                throw new SamlErrorStatusException($"An error SAML response status ({samlResponse.Status.StatusCode}) was received.", samlResponse.Status);
            }

            logger.LogDebug($"The SAML response status is success.");

            // Decryption and signature verification of the assertion come before the assertion
            // security checks in ProcessSamlAssertion.
            SamlAssertion samlAssertion = await GetSamlAssertionAsync(samlResponse);

            SpSsoResult ssoResult = await ProcessSamlAssertion(samlAssertion);
            ssoResult.IsInResponseTo = isInResponseTo;

            return ssoResult;
        }

        /// <summary>
        /// Verifies the SAML response signature.
        /// </summary>
        /// <param name="samlResponseElement">The SAML response element.</param>
        private async Task VerifySamlResponseSignatureAsync(XmlElement samlResponseElement)
        {
            // When neither WantSamlResponseSigned nor WantAssertionOrResponseSigned is set, the
            // response signature is ignored and both flags stay false.
            if (!partnerIdentityProviderConfiguration.WantSamlResponseSigned &&
                !partnerIdentityProviderConfiguration.WantAssertionOrResponseSigned)
            {
                return;
            }

            // An unsigned response is fatal only under WantSamlResponseSigned. Under
            // WantAssertionOrResponseSigned alone the method returns, and the assertion signature
            // has to meet the requirement.
            if (!samlResponseElement.IsSigned())
            {
                if (partnerIdentityProviderConfiguration.WantSamlResponseSigned)
                {
                    throw new SamlSignatureException("The SAML response isn't signed.");
                }

                return;
            }

            // This is set before verification, so a signed response that fails to verify still
            // counts as signed in the assertion step's error messages.
            samlResponseSigned = true;

            logger.LogDebug($"Verifying the SAML response signature.");

            // The digest and signature algorithms are checked before any certificate is loaded.
            CheckDigestAndSignatureAlgorithms(samlResponseElement);

            if (partnerIdentityProviderConfiguration.UseEmbeddedCertificate)
            {
                logger.LogDebug($"The embedded certificate is being used for the signature verification.");
            }

            DisposableList<X509Certificate2> x509Certificates;

            // With UseEmbeddedCertificate, no configured certificates are loaded and a null list
            // is passed, as the debug log above reports.
            if (!partnerIdentityProviderConfiguration.UseEmbeddedCertificate)
            {
                x509Certificates = await GetPartnerProviderSignatureCertificatesAsync();
            }
            else
            {
                x509Certificates = null;
            }

            using (x509Certificates)
            {
                // A failed verification is fatal only under WantSamlResponseSigned. Otherwise
                // samlResponseSignatureVerified stays false and the assertion must carry a valid
                // signature instead.
                if (!await VerifyMessageSignatureAsync(samlResponseElement, x509Certificates?.List))
                {
                    if (partnerIdentityProviderConfiguration.WantSamlResponseSigned)
                    {
                        throw new SamlSignatureException("The SAML response signature failed to verify.");
                    }

                    // Check the SAML assertion signature if present.
                    logger.LogDebug($"The SAML response signature failed to verify so the SAML assertion signature will be checked.");

                    return;
                }
            }

            samlResponseSignatureVerified = true;

            logger.LogDebug($"The SAML response signature verified.");
        }

        /// <summary>
        /// Gets the InResponseTo value from the SAML response. If it isn't found in the protocol element then it will
        /// be extracted from the SAML assertion.
        /// </summary>
        /// <param name="samlResponse">The SAML response.</param>
        /// <returns>The InResponseTo value or null if it isn't found.</returns>
        private string GetInResponseTo(SamlResponse samlResponse)
        {
            // The protocol-level InResponseTo is preferred. Only when it is empty is the first
            // non-empty InResponseTo among the assertion's subject confirmations used.
            string inResponseTo = samlResponse.InResponseTo;

            if (String.IsNullOrEmpty(inResponseTo))
            {
                // This runs before the assertion is decrypted or its signature verified, so the
                // value is read from the assertion as received.
                SamlAssertion unsignedSamlAssertion = samlResponse.GetUnsignedAssertion();

                if (unsignedSamlAssertion != null && unsignedSamlAssertion.Subject != null)
                {
                    foreach (var subjectConfirmation in unsignedSamlAssertion.Subject.SubjectConfirmations)
                    {
                        if (subjectConfirmation.SubjectConfirmationData != null &&
                            !String.IsNullOrEmpty(subjectConfirmation.SubjectConfirmationData.InResponseTo))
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
        /// Checks whether the response is an SP-initiated SAML response.
        /// Checks the InResponseTo attribute in the SAML response and SAML assertion.
        /// If neither are available, checks the IdP-initiation configuration settings.
        /// </summary>
        /// <param name="samlResponse">The SAML response.</param>
        private bool CheckInResponseTo(SamlResponse samlResponse)
        {
            // The return value only says whether an InResponseTo was present, not whether it
            // matched a pending request.
            string inResponseTo = GetInResponseTo(samlResponse);
            bool isInResponseTo = !String.IsNullOrEmpty(inResponseTo);

            // For an SP-initiated response the value must match a pending ReceiveSamlResponse
            // state recorded by CreateAuthnRequestAsync. The match is removed, so a second
            // response to the same request is treated as unexpected.
            if (isInResponseTo)
            {
                // Check an SP-initiated SAML response is expected.
                var pendingResponseState = SamlState.ServiceProviderSessionState.GetPendingResponseState(PendingAction.ReceiveSamlResponse, inResponseTo);

                if (pendingResponseState != null)
                {
                    SamlState.ServiceProviderSessionState.PendingResponseStates.Remove(pendingResponseState.CorrelationID);
                }
                else
                {
                    string message = $"An SP-initiated SAML response from {partnerIdentityProviderConfiguration.Name} was received unexpectedly.";

                    // DisableInResponseToCheck turns an unmatched InResponseTo into a debug log,
                    // and the method still returns true.
                    if (partnerIdentityProviderConfiguration.DisableInResponseToCheck)
                    {
                        logger.LogDebug(message);
                    }
                    else
                    {
                        throw new SamlProtocolException(message);
                    }
                }
            }
            else
            {
                // An IdP-iniated SSO response doesn't include an InResponseTo value.
                if (partnerIdentityProviderConfiguration.DisableIdPInitiatedSso)
                {
                    // This is reached only when no InResponseTo was found anywhere. Such a
                    // response is treated as IdP-initiated and refused only when
                    // DisableIdPInitiatedSso is set.
                    throw new SamlNotSupportedException($"IdP-initiated SSO from {partnerIdentityProviderConfiguration.Name} is disabled.");
                }
            }

            return isInResponseTo;
        }

        /// <summary>
        /// Gets and decrypts the SAML response's assertion if encrypted.
        /// </summary>
        /// <param name="samlResponse">The SAML response.</param>
        private async Task<SamlAssertion> GetSamlAssertionAsync(SamlResponse samlResponse)
        {
            // Exactly one assertion is accepted; zero or several are protocol errors.
            if (samlResponse.Assertions.Count == 0)
            {
                throw new SamlProtocolException("The SAML response doesn't contain a SAML assertion.");
            }

            if (samlResponse.Assertions.Count > 1)
            {
                throw new SamlProtocolException("The SAML response contains multiple SAML assertions.");
            }

            AssertionListItem assertionListItem = samlResponse.Assertions[0];

            // Decryption comes before verification, so the signature of an encrypted assertion is
            // checked on the decrypted element.
            assertionListItem = await DecryptSamlAssertionAsync(assertionListItem);

            await VerifySamlAssertionSignatureAsync(assertionListItem);

            SamlAssertion samlAssertion = assertionListItem.SamlAssertion;

            // When the list item exposes a SignedAssertion element, the assertion is rebuilt from
            // that element, so the later checks read the element whose signature was handled
            // above.
            if (assertionListItem.SignedAssertion != null)
            {
                samlAssertion = new SamlAssertion(assertionListItem.SignedAssertion);
            }

            // The hook only observes the assertion; its return value is not used.
            if (Events?.OnSamlAssertionReceived != null)
            {
                Events.OnSamlAssertionReceived(HttpContextAccessor.HttpContext, samlAssertion);
            }

            return samlAssertion;
        }

        /// <summary>
        /// Decrypts the SAML assertion.
        /// </summary>
        /// <param name="assertionListItem">The assertion list item.</param>
        private async Task<AssertionListItem> DecryptSamlAssertionAsync(AssertionListItem assertionListItem)
        {
            // WantAssertionEncrypted rejects a plain assertion. Without it, a plain assertion is
            // returned unchanged.
            if (partnerIdentityProviderConfiguration.WantAssertionEncrypted && assertionListItem.EncryptedAssertion == null)
            {
                throw new SamlEncryptionException("The SAML assertion isn't encrypted.");
            }

            if (assertionListItem.EncryptedAssertion == null)
            {
                return assertionListItem;
            }

            logger.LogDebug($"Decrypting the SAML assertion.");

            Exception decryptionException = null;

            // Each local encryption certificate is tried in order, and the first one that both
            // decrypts and validates returns a new plain AssertionListItem.
            using (var x509Certificates = await GetLocalServiceProviderEncryptionCertificatesAsync())
            {
                foreach (X509Certificate2 x509Certificate in x509Certificates.List)
                {
                    try
                    {
                        XmlElement samlAssertionElement = null;

                        using (var privateKey = x509Certificate.GetPrivateAsymmetricAlgorithm())
                        {
                            logger.LogDebug($"Decryption certificate subject: {x509Certificate.Subject}, serial number: {x509Certificate.SerialNumber}, thumbprint: {x509Certificate.Thumbprint}");

                            samlAssertionElement = DecryptXml(
                                assertionListItem.EncryptedAssertion.EncryptedData,
                                assertionListItem.EncryptedAssertion.EncryptedKeys,
                                privateKey,
                                partnerIdentityProviderConfiguration.KeyEncryptionAlgorithm,
                                partnerIdentityProviderConfiguration.DataEncryptionAlgorithm);
                        }

                        SamlSubject.OnSamlAssertionDecrypted(partnerIdentityProviderConfiguration.Name, samlAssertionElement);

                        // Schema validation sits inside the try, so a decrypted assertion that
                        // fails validation makes the loop go on to the next certificate.
                        ValidateXml(samlAssertionElement);

                        // Replace the encrypted assertion list item with a standard list item.
                        return new AssertionListItem(samlAssertionElement);
                    }
                    catch (Exception exception)
                    {
                        // Only the latest failure is kept. For example, with two certificates that
                        // both fail, the second certificate's exception is the one rethrown.
                        decryptionException = exception;
                    }
                }
            }

            if (decryptionException != null)
            {
                throw decryptionException;
            }

            throw new SamlEncryptionException("The SAML assertion failed to decrypt.");
        }

        /// <summary>
        /// Verifies the SAML assertion signature.
        /// </summary>
        /// <param name="assertionListItem">The assertion list item.</param>
        private async Task VerifySamlAssertionSignatureAsync(AssertionListItem assertionListItem)
        {
            // Verification is needed under WantAssertionSigned, or under
            // WantAssertionOrResponseSigned when the response signature did not verify. For
            // example, with only WantAssertionOrResponseSigned set and a verified response, this
            // returns at once.
            if (!partnerIdentityProviderConfiguration.WantAssertionSigned &&
                !(partnerIdentityProviderConfiguration.WantAssertionOrResponseSigned && !samlResponseSignatureVerified))
            {
                return;
            }

            // Without a signed assertion the requirement cannot be met. The messages below tell
            // apart a missing signature everywhere from a response signature that was present but
            // failed.
            if (assertionListItem.SignedAssertion == null || !assertionListItem.SignedAssertion.IsSigned())
            {
                if (partnerIdentityProviderConfiguration.WantAssertionSigned)
                {
                    throw new SamlSignatureException("The SAML assertion isn't signed.");
                }

                // When only WantAssertionOrResponseSigned is set, this point is reached only if
                // the response was unsigned or failed to verify, and samlResponseSigned tells
                // which.
                if (!samlResponseSigned)
                {
                    throw new SamlSignatureException("Neither the SAML response nor assertion is signed.");
                }
                else
                {
                    throw new SamlSignatureException("The SAML response failed to verify and the assertion isn't signed.");
                }
            }

            logger.LogDebug($"Verifying the SAML assertion signature.");

            CheckDigestAndSignatureAlgorithms(assertionListItem.SignedAssertion);

            if (partnerIdentityProviderConfiguration.UseEmbeddedCertificate)
            {
                logger.LogDebug($"The embedded certificate is being used for the signature verification.");
            }

            DisposableList<X509Certificate2> x509Certificates;

            if (!partnerIdentityProviderConfiguration.UseEmbeddedCertificate)
            {
                x509Certificates = await GetPartnerProviderSignatureCertificatesAsync();
            }
            else
            {
                x509Certificates = null;
            }

            using (x509Certificates)
            {
                // This calls the overload below with the configured certificates, or with null to
                // rely on the embedded certificate.
                if (!await VerifySamlAssertionSignatureAsync(assertionListItem.SignedAssertion, x509Certificates?.List))
                {
                    if (partnerIdentityProviderConfiguration.WantAssertionSigned)
                    {
                        throw new SamlSignatureException("The SAML assertion signature failed to verify.");
                    }

                    // These messages again separate a signed but unverified response from an
                    // unsigned one.
                    if (samlResponseSigned)
                    {
                        throw new SamlSignatureException("Neither the SAML response nor assertion signature verified.");
                    }
                    else
                    {
                        throw new SamlSignatureException("The SAML assertion failed to verify and the response isn't signed.");
                    }
                }
            }

            logger.LogDebug($"The SAML assertion signature verified.");
        }

        /// <summary>
        /// Verifies the SAML assertion signature.
        /// </summary>
        /// <param name="samlAssertionElement">The SAML assertion element.</param>
        /// <param name="x509Certificates">The X.509 certificates.</param>
        /// <returns>true if the signature verifies; otherwise, false.</returns>
        private async Task<bool> VerifySamlAssertionSignatureAsync(XmlElement samlAssertionElement, IList<X509Certificate2> x509Certificates)
        {
            // Any one configured certificate that verifies is enough. A null list means a single
            // check with no certificate, and an empty list returns false.
            if (x509Certificates != null)
            {
                foreach (X509Certificate2 x509Certificate in x509Certificates)
                {
                    if (await VerifyXmlSignatureAsync(samlAssertionElement, x509Certificate))
                    {
                        return true;
                    }
                }
            }
            else
            {
                return await VerifyXmlSignatureAsync(samlAssertionElement, x509Certificate: null);
            }

            return false;
        }

        /// <summary>
        /// Processes the SAML assertion.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        /// <returns>The SP-initiated SSO result.</returns>
        private async Task<SpSsoResult> ProcessSamlAssertion(SamlAssertion samlAssertion)
        {
            logger.LogDebug($"Performing security checks on the SAML assertion.");

            // The replay check runs first, so the assertion ID goes into the cache before the
            // recipient, condition and authn context checks. An assertion rejected by those checks
            // is still recorded as seen.
            await CheckForAssertionReplayAsync(samlAssertion);
            CheckRecipient(samlAssertion);
            CheckConditions(samlAssertion);
            CheckAuthnContext(samlAssertion);

            logger.LogDebug($"The SAML assertion has passed all security checks.");

            // The Name ID is decrypted only after the security checks. A missing NameID yields a
            // null user ID and format.
            NameID nameID = await GetNameIDAsync(samlAssertion);

            string userID = null;
            string nameIDFormat = null;

            if (nameID != null)
            {
                userID = nameID.Name;
                nameIDFormat = nameID.Format;
            }

            logger.LogDebug($"The name identifier from the SAML assertion is: {userID}");

            IList<SamlAttribute> attributes = samlAssertion.GetAttributes();

            // The mapping rules may change both the user ID and the attribute list, which are
            // passed by reference.
            ApplyMappingRules(ref userID, ref attributes);

            var ssoResult = new SpSsoResult { UserID = userID, NameIDFormat = nameIDFormat };

            // Attributes is left unset when the mapped list is null or empty.
            if (attributes != null && attributes.Count > 0)
            {
                ssoResult.Attributes = attributes;
            }

            ssoResult.AuthnContext = GetAuthnContext(samlAssertion);

            // A new SSO session is recorded for the partner. InitiateSloAsync later reads these
            // sessions to choose a default partner.
            SamlState.ServiceProviderSessionState.AddSsoSessionState(CreateSsoSessionState(partnerIdentityProviderConfiguration.Name, samlAssertion));

            return ssoResult;
        }

        /// <summary>
        /// Checks for a SAML assertion replay.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private async Task CheckForAssertionReplayAsync(SamlAssertion samlAssertion)
        {
            if (partnerIdentityProviderConfiguration.DisableAssertionReplayCheck)
            {
                return;
            }

            // The disable flag and a missing ID cache both skip replay protection; the missing
            // cache is only logged at debug level.
            if (IDCache == null)
            {
                logger.LogDebug($"An ID cache hasn't been specified so assertion replay won't be checked.");

                return;
            }

            // The default expiry is one hour from now. With a future NotOnOrAfter, the expiry
            // becomes NotOnOrAfter plus the clock skew; for example, NotOnOrAfter ten minutes
            // ahead with a three-minute skew keeps the ID for thirteen minutes.
            DateTime itemExpiry = DateTime.UtcNow + defaultAssertionValidityTimeSpan;

            // If NotOnOrAfter is defined in the assertion then use it to dynamically expire the item from the cache.
            if (samlAssertion.Conditions != null && samlAssertion.Conditions.NotOnOrAfter.HasValue)
            {
                // A NotOnOrAfter that has already passed keeps the one-hour default, so the ID is
                // still cached.
                if (samlAssertion.Conditions.NotOnOrAfter.Value > DateTime.UtcNow)
                {
                    // Apply clock skew since a client in this timezone will accept the assertion until NotOnOrAfter + clock skew.
                    itemExpiry = samlAssertion.Conditions.NotOnOrAfter.Value + partnerIdentityProviderConfiguration.ClockSkew;

                    // Do not cache the assertion ID if the assertion has expired.
                    if (itemExpiry <= DateTime.UtcNow)
                    {
                        return;
                    }
                }
            }

            // A true result means the ID was already in the cache, and the assertion is rejected
            // as a replay.
            bool isReplay = await IDCache.AddAsync(samlAssertion.ID, itemExpiry);

            if (isReplay)
            {
                throw new SamlProtocolException($"The SAML assertion with ID {samlAssertion.ID} is being replayed.");
            }
        }

        /// <summary>
        /// Checks the SAML assertion's recipient. Reference https://docs.oasis-open.org/security/saml/v2.0/saml-profiles-2.0-os.pdf
        /// Section 4.1.4.2 when checking the SubjectConfirmationData's recipient count.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private void CheckRecipient(SamlAssertion samlAssertion)
        {
            if (partnerIdentityProviderConfiguration.DisableRecipientCheck)
            {
                return;
            }

            bool hasRecipient = false;
            string recipient = null;

            if (samlAssertion.Subject != null)
            {
                // The ACS URL is made absolute the same way as in the authn request, so a
                // Recipient that echoes it matches.
                string acsUrl = ToAbsoluteUrl(localServiceProviderConfiguration.AssertionConsumerServiceUrl, localServiceProviderConfiguration.ResolveToHttps);

                // Any subject confirmation whose Recipient equals the SP name or the ACS URL,
                // ignoring case, passes. For example, with recipients X and the ACS URL the check
                // passes on the second; if none match, the last non-empty recipient is named in
                // the exception.
                foreach (var subjectConfirmation in samlAssertion.Subject.SubjectConfirmations)
                {
                    if (subjectConfirmation.SubjectConfirmationData != null && !String.IsNullOrEmpty(subjectConfirmation.SubjectConfirmationData.Recipient))
                    {
                        hasRecipient = true;
                        recipient = subjectConfirmation.SubjectConfirmationData.Recipient;

                        if (recipient.Equals(localServiceProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }

                        if (!String.IsNullOrEmpty(acsUrl) && recipient.Equals(acsUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            return;
                        }

                        logger.LogDebug($"The SAML recipient {recipient} doesn't match the local service provider name {localServiceProviderConfiguration.Name}.");

                        if (!String.IsNullOrEmpty(acsUrl))
                        {
                            logger.LogDebug($"The SAML recipient {recipient} doesn't match the assertion consumer service URL {acsUrl}.");
                        }
                    }
                }
            }

            if (hasRecipient)
            {
                throw new SamlProtocolException($"The SAML recipient {recipient} doesn't match the local service provider name or assertion consumer service URL.");
            }

            // An assertion with no recipient at all is accepted with only a debug log.
            logger.LogDebug("The SAML assertion doesn't include a recipient.");
        }

        /// <summary>
        /// Checks the SAML assertion's conditions.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private void CheckConditions(SamlAssertion samlAssertion)
        {
            // Without a Conditions element, neither the time checks (including subject
            // confirmation times) nor the audience check run.
            if (samlAssertion.Conditions == null)
            {
                return;
            }

            CheckWithinTimePeriod(samlAssertion);
            CheckAudienceRestriction(samlAssertion);
        }

        /// <summary>
        /// Checks whether the SAML assertion is within the valid time period.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private void CheckWithinTimePeriod(SamlAssertion samlAssertion)
        {
            if (partnerIdentityProviderConfiguration.DisableTimePeriodCheck)
            {
                return;
            }

            // The Conditions and each SubjectConfirmationData are all checked with the partner's
            // clock skew, and any one outside its period fails.
            if (!samlAssertion.Conditions.IsWithinTimePeriod(partnerIdentityProviderConfiguration.ClockSkew))
            {
                throw new SamlProtocolException("The SAML assertion is outside the valid time period.");
            }

            if (samlAssertion.Subject != null)
            {
                foreach (var subjectConfirmation in samlAssertion.Subject.SubjectConfirmations)
                {
                    if (subjectConfirmation.SubjectConfirmationData != null && !subjectConfirmation.SubjectConfirmationData.IsWithinTimePeriod(partnerIdentityProviderConfiguration.ClockSkew))
                    {
                        throw new SamlProtocolException("The SAML assertion subject confirmation data is outside the valid time period.");
                    }
                }
            }
        }

        /// <summary>
        /// Checks whether the SAML assertion has the expected service provider audience.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private void CheckAudienceRestriction(SamlAssertion samlAssertion)
        {
            if (partnerIdentityProviderConfiguration.DisableAudienceRestrictionCheck)
            {
                return;
            }

            bool hasAudienceRestriction = false;
            string expectedAudienceRestriction = null;

            // The check passes as soon as any non-empty audience in any AudienceRestriction equals
            // the SP name, ignoring case. Non-matching audiences are logged and skipped, and if
            // none match, the last non-empty audience is reported.
            foreach (var condition in samlAssertion.Conditions.ConditionList)
            {
                if (condition is AudienceRestriction audienceRestriction)
                {
                    foreach (var audience in audienceRestriction.Audiences)
                    {
                        if (!String.IsNullOrEmpty(audience.Uri))
                        {
                            hasAudienceRestriction = true;
                            expectedAudienceRestriction = audience.Uri;

                            if (!expectedAudienceRestriction.Equals(localServiceProviderConfiguration.Name, StringComparison.OrdinalIgnoreCase))
                            {
                                logger.LogDebug($"The audience restriction {expectedAudienceRestriction} doesn't match the expected audience restriction {localServiceProviderConfiguration.Name}.");
                                continue;
                            }

                            return;
                        }
                    }
                }
            }

            if (hasAudienceRestriction)
            {
                throw new SamlProtocolException($"The audience restriction {expectedAudienceRestriction} doesn't match the expected audience restriction {localServiceProviderConfiguration.Name}.");
            }

            // An assertion without any non-empty audience is accepted with a debug log.
            logger.LogDebug($"The SAML assertion doesn't include an audience restriction.");
        }

        /// <summary>
        /// Checks the SAML assertion's authn context.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private void CheckAuthnContext(SamlAssertion samlAssertion)
        {
            if (partnerIdentityProviderConfiguration.DisableAuthnContextCheck)
            {
                return;
            }

            // No expected context, or the unspecified class, turns the check off.
            if (String.IsNullOrEmpty(partnerIdentityProviderConfiguration.ExpectedAuthnContext) ||
                partnerIdentityProviderConfiguration.ExpectedAuthnContext == "urn:oasis:names:tc:SAML:2.0:ac:classes:unspecified")
            {
                return;
            }

            bool hasAuthnContext = false;
            string actualAuthnContext = null;

            IList<AuthnStatement> authnStatements = samlAssertion.GetAuthenticationStatements();

            // Any authn statement whose class reference equals the expected context passes.
            // Statements without a class reference are ignored, and the error tells a mismatch
            // apart from an absent context.
            foreach (var authnStatement in authnStatements)
            {
                if (authnStatement.AuthnContext != null && authnStatement.AuthnContext.AuthnContextClassRef != null &&
                    !String.IsNullOrEmpty(authnStatement.AuthnContext.AuthnContextClassRef.Uri))
                {
                    hasAuthnContext = true;
                    actualAuthnContext = authnStatement.AuthnContext.AuthnContextClassRef.Uri;

                    if (!actualAuthnContext.Equals(partnerIdentityProviderConfiguration.ExpectedAuthnContext, StringComparison.OrdinalIgnoreCase))
                    {
                        logger.LogDebug($"The authn context {actualAuthnContext} doesn't match the expected authn context {partnerIdentityProviderConfiguration.ExpectedAuthnContext}.");
                        continue;
                    }

                    return;
                }
            }

            string errorMessage;

            if (hasAuthnContext)
            {
                errorMessage = $"The authn context {actualAuthnContext} doesn't match the expected authn context {partnerIdentityProviderConfiguration.ExpectedAuthnContext}.";
            }
            else
            {
                errorMessage = $"The SAML assertion doesn't include an authn context.";
            }

            throw new SamlProtocolException(errorMessage);
        }

        /// <summary>
        /// Gets the SAML assertion's authn context.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private string GetAuthnContext(SamlAssertion samlAssertion)
        {
            IList<AuthnStatement> authnStatements = samlAssertion.GetAuthenticationStatements();

            // Returns the first non-empty class reference URI, whatever ExpectedAuthnContext is,
            // or null when there is none.
            foreach (var authnStatement in authnStatements)
            {
                if (authnStatement.AuthnContext != null && authnStatement.AuthnContext.AuthnContextClassRef != null &&
                    !String.IsNullOrEmpty(authnStatement.AuthnContext.AuthnContextClassRef.Uri))
                {
                    return authnStatement.AuthnContext.AuthnContextClassRef.Uri;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the SAML assertion's Name ID.
        /// </summary>
        /// <param name="samlAssertion">The SAML assertion.</param>
        private async Task<NameID> GetNameIDAsync(SamlAssertion samlAssertion)
        {
            // WantNameIDEncrypted requires an EncryptedID, so a plain NameID or a missing subject
            // is rejected.
            if (partnerIdentityProviderConfiguration.WantNameIDEncrypted)
            {
                if (samlAssertion.Subject == null || samlAssertion.Subject.EncryptedID == null)
                {
                    throw new SamlEncryptionException("The Name ID isn't encrypted.");
                }
            }

            if (samlAssertion.Subject != null && samlAssertion.Subject.EncryptedID != null)
            {
                logger.LogDebug($"Decrypting the Name ID.");

                Exception decryptionException = null;

                // Each local encryption certificate is tried in turn, as for the assertion. On
                // success the decrypted NameID replaces Subject.NameID and the loop stops.
                using (var x509Certificates = await GetLocalServiceProviderEncryptionCertificatesAsync())
                {
                    foreach (X509Certificate2 x509Certificate in x509Certificates.List)
                    {
                        try
                        {
                            XmlElement nameIDElement = null;

                            using (var privateKey = x509Certificate.GetPrivateAsymmetricAlgorithm())
                            {
                                logger.LogDebug($"Decryption certificate subject: {x509Certificate.Subject}, serial number: {x509Certificate.SerialNumber}, thumbprint: {x509Certificate.Thumbprint}");

                                nameIDElement = DecryptXml(
                                    samlAssertion.Subject.EncryptedID.EncryptedData,
                                    samlAssertion.Subject.EncryptedID.EncryptedKeys, 
                                    privateKey,
                                    partnerIdentityProviderConfiguration.KeyEncryptionAlgorithm,
                                    partnerIdentityProviderConfiguration.DataEncryptionAlgorithm);
                            }

                            samlAssertion.Subject.NameID = new NameID(nameIDElement);

                            // Clearing is needed because an earlier certificate may have failed.
                            // Without it, that earlier exception would be rethrown even though a
                            // later certificate succeeded.
                            decryptionException = null;

                            break;
                        }
                        catch (Exception exception)
                        {
                            // Save so it can be rethrown if the assertion doesn't decrypt with any of the certificates.
                            decryptionException = exception;

                            continue;
                        }
                    }
                }

                if (decryptionException != null)
                {
                    throw decryptionException;
                }
            }

            // A missing subject or NameID returns null, which ProcessSamlAssertion turns into a
            // null user ID and format.
            if (samlAssertion.Subject == null || samlAssertion.Subject.NameID == null)
            {
                return null;
            }

            return samlAssertion.Subject.NameID;
        }

        /// <summary>
        /// One hour: the replay-cache lifetime used when the assertion gives no future
        /// NotOnOrAfter.
        /// </summary>
        static readonly TimeSpan defaultAssertionValidityTimeSpan = new TimeSpan(1, 0, 0);
    }
}
