/*
 * Base class for a SAML 2.0 provider that keeps per-user SAML state in an SSO session store,
 * receives messages over the HTTP-Redirect, HTTP-POST, HTTP-Artifact and SOAP bindings, and
 * builds, signs, encrypts and verifies logout and artifact messages. Derived classes supply the
 * local and partner configuration, the provider session state, the event hooks and the
 * certificates. The shared methods read those on every call, so a derived class must have them
 * resolved first. A logout request sent or received leaves a pending response state under a random
 * correlation ID in ProviderSessionState, and a later step finds it again by action and
 * InResponseTo. Artifact flows cache outgoing messages under the artifact string and fetch
 * incoming ones through a signed or unsigned SOAP ArtifactResolve exchange.
 */
using ComponentSpace.Saml2.Assertions;
using ComponentSpace.Saml2.Bindings;
using ComponentSpace.Saml2.Bindings.Artifact;
using ComponentSpace.Saml2.Bindings.Post;
using ComponentSpace.Saml2.Bindings.Redirect;
using ComponentSpace.Saml2.Bindings.Soap;
using ComponentSpace.Saml2.Cache;
using ComponentSpace.Saml2.Certificates;
using ComponentSpace.Saml2.Configuration;
using ComponentSpace.Saml2.Configuration.MappingRules;
using ComponentSpace.Saml2.Configuration.Resolver;
using ComponentSpace.Saml2.Events;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Protocols;
using ComponentSpace.Saml2.Session;
using ComponentSpace.Saml2.Session.State;
using ComponentSpace.Saml2.Utility;
using ComponentSpace.Saml2.XmlSecurity;
using ComponentSpace.Saml2.XmlSecurity.Encryption;
using ComponentSpace.Saml2.XmlSecurity.Signature;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;

namespace ComponentSpace.Saml2;

public abstract class SamlProvider : ISamlProvider, IArtifactResolver
{
	/// <summary>
	/// Lifetime of a message cached for the HTTP-Artifact binding: SendMessageAsync stores each
	/// entry with an expiry of the current UTC time plus these 10 minutes.
	/// </summary>
	private static readonly TimeSpan	defaultArtifactCacheTimeSpan = new TimeSpan(0, 10, 0);
	/// <summary>
	/// Process-wide flag held as an int so that Interlocked.Exchange can swap it; 0 means the
	/// startup details have not been logged yet and 1 means some instance already logged them.
	/// </summary>
	private static int loggedStartup = Convert.ToInt32(false);

	private readonly ILogger<SamlProvider> logger;

	public abstract Task<ISsoStatus> GetStatusAsync();

	public abstract Task ClearSessionAsync(string partnerName = null);

	public abstract Task ResolveArtifactAsync();

	/// <summary>
	/// Configuration of this side and of the current partner. Every check, builder and sender below
	/// reads these, so they must be resolved before any of those methods runs.
	/// </summary>
	internal abstract LocalProviderConfiguration LocalProviderConfiguration { get; }
	internal abstract PartnerProviderConfiguration PartnerProviderConfiguration { get; }
	internal abstract ProviderSessionState ProviderSessionState { get; }
	internal abstract ISamlProviderEvents ProviderEvents { get; }

	/// <summary>
	/// Callers wrap each returned list in using so that it is disposed, and take List[0] as the
	/// certificate for signing or encryption.
	/// </summary>
	internal abstract Task<DisposableList<X509Certificate2>> GetLocalProviderSignatureCertificatesAsync();
	internal abstract Task<DisposableList<X509Certificate2>> GetPartnerProviderSignatureCertificatesAsync();
	internal abstract Task<DisposableList<X509Certificate2>> GetPartnerProviderEncryptionCertificatesAsync();
	/// <summary>
	/// ResolveArtifactAsync calls this before it reads any PartnerProviderConfiguration value, so
	/// the partner lookup rests on whatever this method does with the parsed artifact.
	/// </summary>
	internal abstract Task IdentifyArtifactSourceAsync(HttpArtifactType4 httpArtifact);

	internal IHttpContextAccessor HttpContextAccessor
	{ get; }

	internal ISamlConfigurationNameResolver SamlConfigurationNameResolver
	{ get; }

	internal ISamlConfigurationResolver SamlConfigurationResolver
	{ get; }

	internal ICertificateManager CertificateManager
	{ get; }

	internal ICertificateLoader CertificateLoader
	{ get; }

	internal IIDCache IDCache
	{ get; }

	internal ISsoSessionStore SsoSessionStore
	{ get; }

	internal IHttpPostBinding HttpPostBinding
	{ get; }

	internal IHttpRedirectBinding	HttpRedirectBinding
	{ get; }

	internal IHttpArtifactBinding HttpArtifactBinding
	{ get; }

	internal IArtifactCache ArtifactCache
	{ get; }

	internal ISoapBinding SoapBinding
	{ get; }

	internal IUrlUtility UrlUtility
	{ get; }

	internal ISamlSchemaValidator SamlSchemaValidator
	{ get; }

	internal IXmlSignature XmlSignature
	{ get; }

	internal IXmlEncryption XmlEncryption
	{ get; }

	/// <summary>
	/// Per-session state. LoadSamlStateAsync sets it and SaveSamlStateAsync persists it;
	/// GetConfigurationName and LogSessionState read it without loading, so it has to be loaded
	/// first.
	/// </summary>
	internal SamlState SamlState
	{ get; set; }

	public SamlProvider(IHttpContextAccessor httpContextAccessor, 
			ISamlConfigurationNameResolver samlConfigurationNameResolver, ISamlConfigurationResolver samlConfigurationResolver,
			ICertificateManager certificateManager, ICertificateLoader certificateLoader,
			IIDCache idCache, ISsoSessionStore ssoSessionStore, IHttpPostBinding httpPostBinding,
			IHttpRedirectBinding httpRedirectBinding, IHttpArtifactBinding httpArtifactBinding,
			IArtifactCache artifactCache, ISoapBinding soapBinding,
			IUrlUtility urlUtility, ISamlSchemaValidator samlSchemaValidator,
			IXmlSignature	xmlSignature, IXmlEncryption xmlEncryption,
			IOptionsMonitor<CookiePolicyOptions> cookiePolicyOptions, ILoggerFactory loggerFactory)
	{
		// The logger factory is stored statically for LogUtility, so each new instance overwrites
		// it for the whole process.
		LogUtility.LoggerFactory = loggerFactory;
		logger = loggerFactory.CreateLogger<SamlProvider>();

		HttpContextAccessor = httpContextAccessor;
		SamlConfigurationNameResolver = samlConfigurationNameResolver;
		SamlConfigurationResolver = samlConfigurationResolver;
		CertificateManager = certificateManager;
		CertificateLoader = certificateLoader;
		IDCache = idCache;
		SsoSessionStore = ssoSessionStore;
		HttpPostBinding = httpPostBinding;
		HttpRedirectBinding = httpRedirectBinding;
		HttpArtifactBinding = httpArtifactBinding;
		ArtifactCache = artifactCache;
		SoapBinding = soapBinding;
		UrlUtility = urlUtility;
		SamlSchemaValidator = samlSchemaValidator;
		XmlSignature = xmlSignature;
		XmlEncryption = xmlEncryption;

		// Only log once in case there are multiple instances.
		if (!LoggedStartup())
		{
			// Only the first instance in the process gets here, because LoggedStartup returns
			// false just once.
			LogUtility.LogEnvironment(logger);

			logger.LogDebug("Configuration resolver: " + SamlConfigurationResolver.GetType().FullName);
			logger.LogDebug("Certificate manager: " + CertificateManager.GetType().FullName);
			logger.LogDebug("Certificate loader: " + CertificateLoader.GetType().FullName);
			logger.LogDebug("ID cache: " + IDCache.GetType().FullName);
			logger.LogDebug("Artifact cache: " + ArtifactCache.GetType().FullName);
			logger.LogDebug("SSO session store: " + SsoSessionStore.GetType().FullName);

			// The cookie policy is logged only when it sets a minimum SameSite mode other than
			// None.
			if (cookiePolicyOptions.CurrentValue.MinimumSameSitePolicy != SameSiteMode.None)
			{
				logger.LogDebug($"CookiePolicyOptions.MinimumSameSitePolicy: {cookiePolicyOptions.CurrentValue.MinimumSameSitePolicy}");
			}

			// The resolver's ToString output is handed to LogUtility as the configuration text to
			// log.
			LogUtility.LogConfiguration(logger, SamlConfigurationResolver.ToString());
			logger.LogDebug("The SAML SSO environment has been successfully initialized.");
		}
	}

	/// <summary>
	/// Loads the state, creates ConfigurationState when none exists, records the name and saves
	/// again. Loading first keeps other values already stored in the session, and the save makes
	/// the name visible to later requests that call LoadSamlStateAsync.
	/// </summary>
	public async Task SetConfigurationNameAsync(string configurationName)
	{
		await LoadSamlStateAsync();

		if (SamlState.ConfigurationState == null)
		{
			SamlState.ConfigurationState = new ConfigurationState();
		}

		SamlState.ConfigurationState.ConfigurationName = configurationName;

		await SaveSamlStateAsync();

		logger.LogDebug("The configuration name has been set to " + configurationName + ".");
	}

	/// <summary>
	/// Peek at the message type e.g. AuthnRequest, SamlResponse without consuming the message.
	/// </summary>
	/// <returns>The SAMLMessageType.</returns>
	public async Task<SamlMessageType> PeekMessageTypeAsync()
	{
		try
		{
			// When only the artifact binding matches, the message would have to be fetched from
			// the partner over SOAP via ResolveArtifactAsync, so the method returns Unknown rather
			// than making that round trip.
			if (!HttpRedirectBinding.IsValid() && !HttpPostBinding.IsValid() && HttpArtifactBinding.IsValid())
			{
				logger.LogDebug("The message type cannot be determined without resolving the artifact.");

				return SamlMessageType.Unknown;
			}

			// Redirect and POST requests are decoded here in full; the result is parsed only to
			// test its root element.
			var receiveResult = await ReceiveMessageAsync();

			var messageElement = receiveResult.Message.CreateDocument().DocumentElement;

			// The root element is tested against each message type in turn and the first match
			// wins; an element that fits none falls through to Unknown.
			if (AuthnRequest.IsValid(messageElement))
			{
				return SamlMessageType.AuthnRequest;
			}
			else if (SamlResponse.IsValid(messageElement))
			{
				return SamlMessageType.SamlResponse;
			}
			else if (LogoutRequest.IsValid(messageElement))
			{
				return SamlMessageType.LogoutRequest;
			}
			else if (LogoutResponse.IsValid(messageElement))
			{
				return SamlMessageType.LogoutResponse;
			}
		}
		catch (Exception exception)
		{
			// Any failure, including an unrecognized request or bad XML, is logged at debug level
			// and turned into Unknown rather than thrown.
			logger.LogDebug(exception, "The SAML message type couldn't be determined.");
		}

		return SamlMessageType.Unknown;
	}

	/// <summary>
	/// An already absolute URL is returned unchanged, even when resolveToHttps is true. Only a
	/// relative URL is made absolute and, if asked, switched to https.
	/// </summary>
	internal string ToAbsoluteUrl(string url, bool resolveToHttps = false)
	{
		if (UrlUtility.IsAbsoluteUrl(url))
		{
			return url;
		}

		url = UrlUtility.ToAbsoluteUrl(url);

		if (resolveToHttps)
		{
			url = UrlUtility.ToHttpsUrl(url);
		}

		return url;
	}

	/// <summary>
	/// Returns null when no configuration name has been set; SamlState itself must not be null
	/// here.
	/// </summary>
	internal string GetConfigurationName()
	{
		return SamlState.ConfigurationState?.ConfigurationName;
	}

	/// <summary>
	/// Returns null when no session store was injected, so logging can still run without one.
	/// </summary>
	internal string GetSessionID()
	{
		if (SsoSessionStore == null)
		{
			return null;
		}

		return SsoSessionStore.SessionID;
	}

	internal void LogSessionState()
	{
		LogUtility.Log(logger, SamlState, GetSessionID());
	}

	/// <summary>
	/// Builds the record used later to find and end this user's SSO session with the given partner,
	/// keeping the NameID and every non-empty session index from the assertion.
	/// </summary>
	internal SsoSessionState CreateSsoSessionState(string partnerName, SamlAssertion samlAssertion)
	{
		var ssoSessionState = new SsoSessionState() {PartnerName = partnerName};

		// Save the NameID.
		if (samlAssertion.Subject != null && samlAssertion.Subject.NameID != null)
		{
			// The NameID is stored as its XML text so that the Format and qualifiers survive;
			// CreateLogoutRequestAsync and GetSsoSessionState parse it back into an element.
			ssoSessionState.NameID = samlAssertion.Subject.NameID.ToXml(XmlExtensions.CreateDocument()).OuterXml;
		}

		// Save current session index values (if any) to keep track of user authentication sessions.
		foreach (AuthnStatement authnStatement in samlAssertion.GetAuthenticationStatements())
		{
			// Statements without a session index are skipped, so an assertion with none yields an
			// empty SessionIndexes list.
			if (!string.IsNullOrEmpty(authnStatement.SessionIndex))
			{
				ssoSessionState.SessionIndexes.Add(authnStatement.SessionIndex);
			}
		}

		return ssoSessionState;
	}

	/// <summary>
	/// Loads SamlState from the store; when the store returns null, or nothing has been loaded at
	/// all, a fresh state is created and saved at once.
	/// </summary>
	internal virtual async Task LoadSamlStateAsync()
	{
		if (SsoSessionStore != null)
		{
			// With no store this step is skipped and SamlState keeps whatever value it already
			// had.
			SamlState = await SsoSessionStore.LoadAsync<SamlState>();
		}

		if (SamlState == null)
		{
			logger.LogDebug("SSO session state is being initialized.");

			SamlState = new SamlState();

			// Saving at once writes the new empty state to the store; with no store the save does
			// nothing.
			await SaveSamlStateAsync();
		}
	}

	/// <summary>
	/// A missing store makes saving a no-op, so state then lives only on this object.
	/// </summary>
	internal async Task SaveSamlStateAsync()
	{
		if (SsoSessionStore == null)
		{
			return;
		}

		await SsoSessionStore.SaveAsync(SamlState);
	}

	/// <summary>
	/// Picks the first binding that recognizes the current request, in the order Redirect, POST,
	/// Artifact, SOAP. The order matters when a request could match more than one.
	/// </summary>
	internal async Task<ReceiveResult> ReceiveMessageAsync()
	{
		if (HttpRedirectBinding.IsValid())
		{
			return await HttpRedirectBinding.ReceiveMessageAsync();
		}
		
		if (HttpPostBinding.IsValid())
		{
			return await HttpPostBinding.ReceiveMessageAsync();
		}

		if (HttpArtifactBinding.IsValid())
		{
			// For an artifact, only the artifact string arrives in the HTTP request; the actual
			// message is fetched from the partner and copied into the result's Message, so callers
			// see the same shape as with the other bindings.
			var receiveResult = await HttpArtifactBinding.ReceiveArtifactAsync();

			var messageElement = await ResolveArtifactAsync(receiveResult.Artifact);

			receiveResult.Message = messageElement.OuterXml;

			return receiveResult;
		}

		if (SoapBinding.IsValid())
		{
			return await SoapBinding.ReceiveRequestAsync();
		}

		// No binding matched; the request is logged before the exception so the unmatched request
		// can be inspected.
		logger.LogDebug("The HTTP request is unrecognized.");

		UrlUtility.LogRequest();

		throw new SamlBindingException("A SAML message cannot be received as the HTTP request is unrecognized.");
	}

	/// <summary>
	/// Schema validation can be switched off by the local configuration. Otherwise any failure
	/// throws with the validator's errors and warnings attached.
	/// </summary>
	internal void ValidateXml(XmlElement xmlElement)
	{
		// Check if the XML schema check has been disabled.
		if (LocalProviderConfiguration.DisableSchemaCheck)
		{
			return;
		}

		// Errors and Warnings are read from the validator after Validate, so they describe this
		// element only if the validator keeps state per call.
		if (!SamlSchemaValidator.Validate(xmlElement))
		{
			throw new SamlSchemaValidationException("The XML failed to validate against the SAML XML Schemas.",
				SamlSchemaValidator.Errors, SamlSchemaValidator.Warnings);
		}
	}

	/// <summary>
	/// Looks first for the message's own Issuer, then for any Issuer in the message; an empty
	/// result from both throws, since callers need an issuer name.
	/// </summary>
	internal string GetIssuerName(XmlElement messageElement)
	{
		var issuerName = Issuer.GetIssuerName(messageElement);

		if (string.IsNullOrEmpty(issuerName))
		{
			issuerName = Issuer.GetAnyIssuerName(messageElement);
		}
		
		if (string.IsNullOrEmpty(issuerName))
		{
			throw new SamlProtocolException("The SAML message does not include an issuer.");
		}

		return issuerName;
	}

	/// <summary>
	/// Tries each candidate certificate's public key against the Redirect binding's detached
	/// signature and stops at the first success. A null or empty list yields false.
	/// </summary>
	internal async Task<bool> VerifyHttpRedirectBindingSignatureAsync(IList<X509Certificate2> x509Certificates)
	{
		if (x509Certificates != null)
		{
			foreach (var x509Certificate in x509Certificates)
			{
				// The public key object is disposed after each attempt, whether it succeeded or
				// not.
				using (var publicKey = x509Certificate.GetPublicAsymmetricAlgorithm())
				{
					if (await HttpRedirectBinding.VerifySignatureAsync(publicKey))
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// A null list means the signature is checked with the certificate embedded in the XML, via a
	/// null certificate; a non-null but empty list yields false.
	/// </summary>
	internal async Task<bool> VerifyMessageSignatureAsync(XmlElement xmlElement, IList<X509Certificate2> x509Certificates)
	{
		if (x509Certificates != null)
		{
			// Iterate through the certificate candidates, verifying until the signature succeeds.
			foreach (var x509Certificate in x509Certificates)
			{
				if (await VerifyXmlSignatureAsync(xmlElement, x509Certificate))
				{
					return true;
				}
			}
		}
		else
		{
			// Verify with the embedded certificate.
			return await VerifyXmlSignatureAsync(xmlElement, null);
		}

		// Reached only when every listed certificate failed, or the list was empty.
		return false;
	}

	/// <summary>
	/// Accepts a request whose Destination equals either the local name or the local URL, ignoring
	/// case. An empty Destination is only logged and accepted, and the partner configuration can
	/// turn the whole check off.
	/// </summary>
	internal void CheckDestination(RequestAbstractType samlRequest, string destinationName, string destinationUrl)
	{
		// Check if the destination check has been disabled.
		if (PartnerProviderConfiguration.DisableDestinationCheck)
		{
			return;
		}

		// A missing Destination is allowed: it is logged and the method returns without throwing.
		if (string.IsNullOrEmpty(samlRequest.Destination))
		{
			logger.LogDebug("The SAML request doesn't include a destination.");
		}
		else
		{
			if (samlRequest.Destination.Equals(destinationName, StringComparison.OrdinalIgnoreCase))
			{
				return;

			}

			if (!string.IsNullOrEmpty(destinationUrl) &&
				samlRequest.Destination.Equals(destinationUrl, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			logger.LogDebug($"The SAML request destination {samlRequest.Destination} doesn't match the local provider name {destinationName}.");

			if (!string.IsNullOrEmpty(destinationUrl))
			{
				logger.LogDebug($"The SAML request destination {samlRequest.Destination} doesn't match the local provider URL {destinationUrl}.");
			}

			throw new SamlProtocolException($"The SAML request destination {samlRequest.Destination} doesn't match the local provider name {destinationName} or URL {destinationUrl}.");
		}
	}

	/// <summary>
	/// Same rules as the request overload, applied to a status response's Destination.
	/// </summary>
	internal void CheckDestination(StatusResponseType samlResponse, string destinationName, string destinationUrl)
	{
		// Check if the destination check has been disabled.
		if (PartnerProviderConfiguration.DisableDestinationCheck)
		{
			return;
		}

		if (string.IsNullOrEmpty(samlResponse.Destination))
		{
			logger.LogDebug("The SAML response doesn't include a destination.");
		}
		else
		{
			if (samlResponse.Destination.Equals(destinationName, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			if (!string.IsNullOrEmpty(destinationUrl) &&
				samlResponse.Destination.Equals(destinationUrl, StringComparison.OrdinalIgnoreCase))
			{
				return;
			}

			logger.LogDebug($"The SAML response destination {samlResponse.Destination} doesn't match the local provider name {destinationName}.");

			if (!string.IsNullOrEmpty(destinationUrl))
			{
				logger.LogDebug($"The SAML response destination {samlResponse.Destination} doesn't match the local provider URL {destinationUrl}.");
			}

			throw new SamlProtocolException($"The SAML response destination {samlResponse.Destination} doesn't match the local provider name {destinationName} or URL {destinationUrl}.");
		}
	}

	/// <summary>
	/// Reads the digest and signature algorithm URIs from the element's XML signature and runs both
	/// checks on them.
	/// </summary>
	internal void CheckDigestAndSignatureAlgorithms(XmlElement xmlElement)
	{
		CheckDigestAlgorithm(XmlSecurityUtility.GetDigestAlgorithm(xmlElement));
		CheckSignatureAlgorithm(XmlSecurityUtility.GetSignatureAlgorithm(xmlElement));
	}

	/// <summary>
	/// SHA-1 is rejected unless the partner enables it. If the partner names an expected digest
	/// algorithm, the value must then equal it exactly, case included.
	/// </summary>
	internal void CheckDigestAlgorithm(string digestAlgorithm)
	{
		// Ensure SHA-1 is enabled if it's being used.
		if (!PartnerProviderConfiguration.EnableSha1Support &&
			IsSha1DigestAlgorithm(digestAlgorithm))
		{
			throw new SamlNotSupportedException("SHA-1 algorithms are not supported.");
		}

		// Check if the digest algorithm is as expected.
		if (string.IsNullOrEmpty(PartnerProviderConfiguration.WantDigestAlgorithm))
		{
			return;
		}

		// An empty expected algorithm skips this test, so any non-SHA-1 digest, or SHA-1 when
		// enabled, passes.
		if (PartnerProviderConfiguration.WantDigestAlgorithm != digestAlgorithm)
		{
			throw new SamlSignatureException($"The expected digest algorithm {PartnerProviderConfiguration.WantDigestAlgorithm} doesn't match the actual digest algorithm {digestAlgorithm}.");
		}
	}

	/// <summary>
	/// Same two steps as CheckDigestAlgorithm, using the three SHA-1 signature URIs and the
	/// partner's expected signature algorithm.
	/// </summary>
	internal void CheckSignatureAlgorithm(string signatureAlgorithm)
	{
		// Ensure SHA-1 is enabled if it's being used.
		if (!PartnerProviderConfiguration.EnableSha1Support &&
			IsSha1SignatureAlgorithm(signatureAlgorithm))
		{
			throw new SamlNotSupportedException("SHA-1 algorithms are not supported.");
		}

		// Check if the signature algorithm is as expected.
		if (string.IsNullOrEmpty(PartnerProviderConfiguration.WantSignatureAlgorithm))
		{
			return;
		}

		if (PartnerProviderConfiguration.WantSignatureAlgorithm != signatureAlgorithm)
		{
			throw new SamlSignatureException($"The expected signature method {PartnerProviderConfiguration.WantSignatureAlgorithm} doesn't match the actual signature method {signatureAlgorithm}.");
		}
	}

	/// <summary>
	/// Applies the partner's mapping rules to the user ID and attributes in list order, each rule
	/// seeing what the previous ones produced. The ref parameters let rules replace the caller's
	/// values.
	/// </summary>
	internal void ApplyMappingRules(ref string userID, ref IList<SamlAttribute> attributes)
	{
		if (PartnerProviderConfiguration.MappingRules == null ||
		    PartnerProviderConfiguration.MappingRules.Count == 0)
		{
			return;
		}

		// The before and after dumps are built only at debug level, as they loop over every
		// attribute.
		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Applying the SAML mapping rules.");

			logger.LogDebug("Prior to mapping:");

			logger.LogDebug("User ID: " + userID);

			if (attributes != null)
			{
				foreach (var attribute in attributes)
				{
					logger.LogDebug($"{attribute.Name}: {attribute}");
				}
			}
		}

		// Example: a first rule that renames an attribute and a second that copies it into the
		// user ID only work in that order, since rule two sees rule one's output.
		foreach (SamlMappingRule rule in PartnerProviderConfiguration.MappingRules)
		{
			logger.LogDebug($"Applying Rule: {rule.Rule}, Name: {rule.Name}, Value: {rule.Value}");
			rule.Apply(ref userID, ref attributes);
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("After mapping:");

			logger.LogDebug("User ID: " + userID);

			if (attributes != null)
			{
				foreach (var attribute in attributes)
				{
					logger.LogDebug($"{attribute.Name}: {attribute}");
				}
			}
		}
	}

	/// <summary>
	/// Builds a logout request for the partner's most recent SSO session, records a pending state
	/// to match the partner's response, clears sessions, and signs the XML unless the Redirect
	/// binding signs it later. Throws when no session to the partner exists.
	/// </summary>
	internal async Task<XmlElement> CreateLogoutRequestAsync(string logoutReason)
	{
		logger.LogDebug("Constructing a logout request.");

		// Retrieve the latest user SSO session for this partner.
		if (!ProviderSessionState.SsoSessions.ContainsKey(PartnerProviderConfiguration.Name))
		{
			throw new SamlProtocolException("There is no SSO session to partner " + PartnerProviderConfiguration.Name + " to logout.");
		}

		// Last() picks the most recently added session for this partner, so only that session's
		// NameID and session indexes go into the request.
		var ssoSessionState = ProviderSessionState.SsoSessions[PartnerProviderConfiguration.Name].Last();

		LogoutRequest logoutRequest = new LogoutRequest();

		logoutRequest.Destination = ToAbsoluteUrl(PartnerProviderConfiguration.SingleLogoutServiceUrl);

		logoutRequest.Issuer = new Issuer
		{
			Name = LocalProviderConfiguration.Name,
			Format = PartnerProviderConfiguration.IssuerFormat,
			NameQualifier = PartnerProviderConfiguration.IssuerQualifier
		};

		// The request expires the partner's configured logout lifetime after now, in UTC.
		logoutRequest.NotOnOrAfter = DateTime.UtcNow.Add(PartnerProviderConfiguration.LogoutRequestLifeTime);

		logoutRequest.Reason = logoutReason;

		if (!string.IsNullOrEmpty(ssoSessionState.NameID))
		{
			// Create the Name ID element from the XML.
			var nameIDElement = ssoSessionState.NameID.CreateDocument().DocumentElement;

			// Encrypt the Name ID if required.
			if (PartnerProviderConfiguration.EncryptLogoutNameID)
			{
				logger.LogDebug("Encrypting the Name ID.");

				// Only the partner's first encryption certificate is used, and its public key
				// encrypts the NameID with the partner's configured key and data algorithms.
				using (var partnerEncryptionCertificates = await GetPartnerProviderEncryptionCertificatesAsync())
				{
					XmlElement encryptedDataElement = null;

					var partnerEncryptionCertificate = partnerEncryptionCertificates.List[0];

					using (var partnerPublicKey = partnerEncryptionCertificate.GetPublicAsymmetricAlgorithm())
					{
						logger.LogDebug($"Encryption certificate subject: {partnerEncryptionCertificate.Subject}, serial number: {partnerEncryptionCertificate.SerialNumber}, thumbprint: {partnerEncryptionCertificate.Thumbprint}");

						encryptedDataElement = EncryptXml(nameIDElement, partnerPublicKey,
							PartnerProviderConfiguration.KeyEncryptionAlgorithm, PartnerProviderConfiguration.DataEncryptionAlgorithm,
							partnerEncryptionCertificate, PartnerProviderConfiguration.KeyEncryptionDigestAlgorithm,
							PartnerProviderConfiguration.KeyEncryptionMaskGenerationFunction);
					}

					var encryptedID = new EncryptedID {EncryptedData = encryptedDataElement};
					logoutRequest.EncryptedID = encryptedID;
				}
			}
			else
			{
				// Without encryption the stored NameID XML is parsed back into a NameID and sent
				// in clear.
				logoutRequest.NameID = new NameID(nameIDElement);
			}
		}

		// Add the session indexes of existing session to cancel.
		if (ssoSessionState.SessionIndexes != null)
		{
			foreach (var sessionindex in ssoSessionState.SessionIndexes)
			{
				logoutRequest.SessionIndexes.Add(new SessionIndex(sessionindex));
			}
		}

		// Call the event if any.
		if (ProviderEvents?.OnLogoutRequestCreated != null)
		{
			// The event may return a different request object. The pending state saved next takes
			// its InResponseTo from the returned object's ID, so a replaced ID is the one the
			// partner's response must answer.
			logoutRequest = ProviderEvents.OnLogoutRequestCreated(HttpContextAccessor.HttpContext, logoutRequest);
		}

		// Allocate a correlation ID.
		var correlationID = RandomNumber.GenerateBase64UrlEncodedRandomString(32);

		// Save the pending state.
		ProviderSessionState.PendingResponseStates[correlationID] = new PendingResponseState
		{
			CorrelationID = correlationID,
			PartnerName = PartnerProviderConfiguration.Name,
			Action = PendingAction.ReceiveLogoutResponse,
			InResponseTo = logoutRequest.ID
		};

		// Check if all user sessions should be cleared.
		if (PartnerProviderConfiguration.DisableClearAllSessionsOnLogout)
		{
			// Only clear this session.
			ProviderSessionState.RemoveSsoSessionState(ssoSessionState);
		}
		else
		{
			// Clear the identity provider session (if any) associated with this SSO user.
			// Remove all SSO sessions to the partner provider as this could be a global logout.
			ProviderSessionState.RemoveSsoSessionState(PartnerProviderConfiguration.Name);
		}

		// Sessions are already removed and the pending state stored before signing, so a signing
		// failure after this point still leaves them changed.
		var logoutRequestElement = logoutRequest.ToXml();

		// Sign the logout request if required.
		if (PartnerProviderConfiguration.SingleLogoutServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" &&
			PartnerProviderConfiguration.SignLogoutRequest)
		{
			logger.LogDebug("Signing the logout request.");

			// An XML signature is added only for bindings other than HTTP-Redirect; for Redirect,
			// SendLogoutRequestAsync hands the private key to the binding instead.
			using (var localProviderX609SignatureCertificates = await GetLocalProviderSignatureCertificatesAsync())
			{
				// Get the certificate and private key to sign.
				X509Certificate2 x509Certificate = localProviderX609SignatureCertificates.List[0];

				using (AsymmetricAlgorithm privateKey = x509Certificate.GetPrivateAsymmetricAlgorithm())
				{
					GenerateXmlSignature(logoutRequestElement, privateKey,
						PartnerProviderConfiguration.DigestAlgorithm, PartnerProviderConfiguration.SignatureAlgorithm,
						"#default samlp saml ds xs xsi", x509Certificate);
				}
			}
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Logout request: " + logoutRequestElement.OuterXml);
		}

		return logoutRequestElement;
	}

	/// <summary>
	/// Builds a logout response, answering inResponseTo, with Success when errorMessage is empty
	/// and Responder with that message otherwise. It is signed as XML unless the binding is
	/// HTTP-Redirect.
	/// </summary>
	internal async Task<XmlElement> CreateLogoutResponseAsync(string errorMessage, string inResponseTo)
	{
		logger.LogDebug("Constructing a logout response.");

		LogoutResponse logoutResponse = new LogoutResponse();

		// Allow a separate response URL.
		if (string.IsNullOrEmpty(PartnerProviderConfiguration.SingleLogoutServiceResponseUrl))
		{
			// The response goes to SingleLogoutServiceResponseUrl when one is configured,
			// otherwise to SingleLogoutServiceUrl.
			logoutResponse.Destination = ToAbsoluteUrl(PartnerProviderConfiguration.SingleLogoutServiceUrl);
		}
		else
		{
			logoutResponse.Destination =
				ToAbsoluteUrl(PartnerProviderConfiguration.SingleLogoutServiceResponseUrl);
		}

		logoutResponse.Issuer = new Issuer
		{
			Name = LocalProviderConfiguration.Name,
			Format = PartnerProviderConfiguration.IssuerFormat,
			NameQualifier = PartnerProviderConfiguration.IssuerQualifier
		};

		logoutResponse.InResponseTo = inResponseTo;

		// Example: an errorMessage of "Session not found" yields status Responder with that text,
		// while null or "" yields Success and a null message.
		var statusCode = string.IsNullOrEmpty(errorMessage) ? "urn:oasis:names:tc:SAML:2.0:status:Success" : "urn:oasis:names:tc:SAML:2.0:status:Responder";
		var statusMessage = errorMessage;

		logoutResponse.Status = new Status(statusCode, statusMessage);

		// Call the event if any.
		if (ProviderEvents?.OnLogoutResponseCreated != null)
		{
			// The event may replace the response object before it is turned into XML and signed.
			logoutResponse = ProviderEvents.OnLogoutResponseCreated(HttpContextAccessor.HttpContext, logoutResponse);
		}

		var logoutResponseElement = logoutResponse.ToXml();

		// Sign the logout response if required.
		if (PartnerProviderConfiguration.SignLogoutResponse &&
			PartnerProviderConfiguration.SingleLogoutServiceBinding != "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")
		{
			logger.LogDebug("Signing the logout response.");

			using (var localProviderX609SignatureCertificates = await GetLocalProviderSignatureCertificatesAsync())
			{
				// Get the certificate and private key to sign.
				X509Certificate2 x509Certificate = localProviderX609SignatureCertificates.List[0];

				using (AsymmetricAlgorithm privateKey = x509Certificate.GetPrivateAsymmetricAlgorithm())
				{
					GenerateXmlSignature(logoutResponseElement, privateKey,
						PartnerProviderConfiguration.DigestAlgorithm, PartnerProviderConfiguration.SignatureAlgorithm,
						"#default samlp saml ds xs xsi", x509Certificate);
				}
			}
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Logout response: " + logoutResponseElement.OuterXml);
		}

		return logoutResponseElement;
	}

	/// <summary>
	/// Lets the send event replace the XML, resolves the endpoint, and sends over the partner's
	/// logout binding. A Redirect binding with signing on gets the private key so that the binding
	/// can sign the query string.
	/// </summary>
	internal async Task SendLogoutRequestAsync(XmlElement logoutRequestElement, string relayState)
	{
		if (ProviderEvents?.OnSendMessage != null)
		{
			logoutRequestElement = ProviderEvents.OnSendMessage(HttpContextAccessor.HttpContext, logoutRequestElement);
		}

		var singleLogoutServiceUrl = ToAbsoluteUrl(PartnerProviderConfiguration.SingleLogoutServiceUrl);

		// Allow the user to override the endpoint URL in code.
		if (ProviderEvents?.OnResolveUrl != null)
		{
			// The resolve event gets the absolute configured URL and can change it; an empty
			// result then throws.
			singleLogoutServiceUrl = ProviderEvents.OnResolveUrl(HttpContextAccessor.HttpContext, SamlEndpointType.SingleLogoutService, singleLogoutServiceUrl);
		}

		if (string.IsNullOrEmpty(singleLogoutServiceUrl))
		{
			throw new SamlConfigurationException("A logout URL has not been configured for partner provider " + PartnerProviderConfiguration.Name + ".");
		}

		// Send the logout request.
		using (var localProviderX509SignatureCertificates = 
			   PartnerProviderConfiguration.SignLogoutRequest && PartnerProviderConfiguration.SingleLogoutServiceBinding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" ?
						await GetLocalProviderSignatureCertificatesAsync() : null)
		{
			// For bindings other than Redirect, or with signing off, the certificate list and key
			// are null and nothing is signed at this stage.
			using (var localProviderPublicKey = localProviderX509SignatureCertificates?.List[0].GetPrivateAsymmetricAlgorithm())
			{
				await SendMessageAsync(singleLogoutServiceUrl,
						PartnerProviderConfiguration.SingleLogoutServiceBinding, logoutRequestElement,
					false, relayState, localProviderPublicKey, PartnerProviderConfiguration.SignatureAlgorithm);
			}
		}
	}

	/// <summary>
	/// Mirror of SendLogoutRequestAsync for responses: the response URL falls back to the request
	/// URL, the resolve event runs with SingleLogoutResponse, and Redirect signing is driven by
	/// SignLogoutResponse.
	/// </summary>
	internal async Task SendLogoutResponseAsync(XmlElement logoutResponseElement, string relayState)
	{
		if (ProviderEvents?.OnSendMessage != null)
		{
			logoutResponseElement = ProviderEvents.OnSendMessage(HttpContextAccessor.HttpContext, logoutResponseElement);
		}

		// Allow a separate response URL.
		var singleLogoutServiceResponseUrl = ToAbsoluteUrl(PartnerProviderConfiguration.SingleLogoutServiceResponseUrl);

		// An empty result from the response URL, after ToAbsoluteUrl, falls back to
		// SingleLogoutServiceUrl before the event gets to see it.
		if (string.IsNullOrEmpty(singleLogoutServiceResponseUrl))
		{
			singleLogoutServiceResponseUrl = ToAbsoluteUrl(PartnerProviderConfiguration.SingleLogoutServiceUrl);
		}

		if (ProviderEvents?.OnResolveUrl != null)
		{
			singleLogoutServiceResponseUrl = ProviderEvents.OnResolveUrl(HttpContextAccessor.HttpContext, SamlEndpointType.SingleLogoutResponse, singleLogoutServiceResponseUrl);
		}

		if (string.IsNullOrEmpty(singleLogoutServiceResponseUrl))
		{
			throw new SamlConfigurationException("A logout URL has not been configured for partner provider " + PartnerProviderConfiguration.Name + ".");
		}

		// Send the logout response.
		using (var localProviderX509SignatureCertificates = 
			   PartnerProviderConfiguration.SignLogoutResponse && PartnerProviderConfiguration.SingleLogoutServiceBinding == "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect" ? 
						await GetLocalProviderSignatureCertificatesAsync() : null)
		{
			using (var localProviderPublicKey = localProviderX509SignatureCertificates?.List[0].GetPrivateAsymmetricAlgorithm())
			{
				// isResponse is true here, unlike in SendLogoutRequestAsync, so the binding
				// encodes the message as a response.
				await SendMessageAsync(singleLogoutServiceResponseUrl,
					PartnerProviderConfiguration.SingleLogoutServiceBinding, logoutResponseElement, 
					true, relayState, localProviderPublicKey, PartnerProviderConfiguration.SignatureAlgorithm);
			}
		}
	}

	/// <summary>
	/// Checks a logout request's signature only when the partner requires one. An empty signature
	/// means the XML must carry its own signature; a non-empty one is the Redirect binding's
	/// detached signature, checked through that binding.
	/// </summary>
	internal async Task VerifyLogoutRequestSignatureAsync(XmlElement logoutRequestElement,
		string signatureAlgorithm, string signature)
	{
		// Check if the logout request should be signed.
		if (!PartnerProviderConfiguration.WantLogoutRequestSigned)
		{
			return;
		}

		logger.LogDebug("Verifying the logout request signature.");

		// Check if the request is unsigned.
		if (string.IsNullOrEmpty(signature))
		{
			// For a detached signature this test is skipped, since the XML itself is then expected
			// to be unsigned.
			if (!logoutRequestElement.IsSigned())
			{
				throw new SamlSignatureException("The logout request isn't signed.");
			}
		}

		// Check the digest and signature algorithms used (if any).
		if (string.IsNullOrEmpty(signatureAlgorithm))
		{
			// With no separate algorithm parameter, both algorithms are read from the XML
			// signature; with one, only that signature algorithm is checked.
			CheckDigestAndSignatureAlgorithms(logoutRequestElement);
		}
		else
		{
			CheckSignatureAlgorithm(signatureAlgorithm);
		}

		// The embedded certificate can only serve an XML signature, so with a detached signature
		// the partner's configured certificates are always loaded.
		var useEmbeddedCertificate = string.IsNullOrEmpty(signature) && PartnerProviderConfiguration.UseEmbeddedCertificate;

		if (useEmbeddedCertificate)
		{
			logger.LogDebug("The embedded certificate is being used for the signature verification.");
		}

		bool verified = false;

		// A null list makes VerifyMessageSignatureAsync use the embedded certificate; a null list
		// on the detached path makes the check fail.
		using (var partnerProviderSignatureCertificates = !useEmbeddedCertificate ? 
			       await GetPartnerProviderSignatureCertificatesAsync() : null)
		{
			if (string.IsNullOrEmpty(signature))
			{
				// Verify the signed XML.
				verified = await VerifyMessageSignatureAsync(logoutRequestElement, partnerProviderSignatureCertificates?.List);
			}
			else
			{
				// Verify the detached signature.
				verified = await VerifyHttpRedirectBindingSignatureAsync(partnerProviderSignatureCertificates?.List);
			}
		}

		// Every failure path, including no certificates, ends here as one SamlSignatureException.
		if (!verified)
		{
			throw new SamlSignatureException("The logout request signature failed to verify.");
		}

		logger.LogDebug("The logout request signature verified.");
	}

	/// <summary>
	/// Same steps as VerifyLogoutRequestSignatureAsync, driven by WantLogoutResponseSigned.
	/// </summary>
	internal async Task VerifyLogoutResponseSignatureAsync(XmlElement logoutResponseElement, string signatureAlgorithm,
		string signature)
	{
		// Check if the logout response should be signed.
		if (!PartnerProviderConfiguration.WantLogoutResponseSigned)
		{
			return;
		}

		logger.LogDebug("Verifying the logout response signature.");

		// Check if the response is unsigned.
		if (string.IsNullOrEmpty(signature))
		{
			if (!logoutResponseElement.IsSigned())
			{
				throw new SamlSignatureException("The logout response isn't signed.");
			}
		}

		// Check the digest and signature algorithms used (if any).
		if (string.IsNullOrEmpty(signatureAlgorithm))
		{
			CheckDigestAndSignatureAlgorithms(logoutResponseElement);
		}
		else
		{
			CheckSignatureAlgorithm(signatureAlgorithm);
		}

		var useEmbeddedCertificate = string.IsNullOrEmpty(signature) && PartnerProviderConfiguration.UseEmbeddedCertificate;

		if (useEmbeddedCertificate)
		{
			logger.LogDebug("The embedded certificate is being used for the signature verification.");
		}

		bool verified = false;

		using (var partnerProviderSignatureCertificates = !useEmbeddedCertificate ?
			       await GetPartnerProviderSignatureCertificatesAsync() : null)
		{
			if (string.IsNullOrEmpty(signature))
			{
				// Verify the signed XML.
				verified = await VerifyMessageSignatureAsync(logoutResponseElement, partnerProviderSignatureCertificates?.List);
			}
			else
			{
				// Verify the detached signature.
				verified = await VerifyHttpRedirectBindingSignatureAsync(partnerProviderSignatureCertificates?.List);
			}
		}

		if (!verified)
		{
			throw new SamlSignatureException("The logout response signature failed to verify.");
		}

		logger.LogDebug("The logout response signature verified.");
	}

	/// <summary>
	/// Handles an incoming logout request: verify signature, parse, raise the event, check the time
	/// window, record a pending SendLogoutResponse state and clear sessions. The returned
	/// correlation ID keys that pending state for the later response.
	/// </summary>
	internal async Task<(string CorrelationID, string LogoutReason)> ProcessLogoutRequestAsync(XmlElement logoutRequestElement,
			string signatureAlgorithm, string signature, string relayState, string binding)
	{
		await VerifyLogoutRequestSignatureAsync(logoutRequestElement, signatureAlgorithm, signature);

		// Parse the request.
		LogoutRequest logoutRequest = new LogoutRequest(logoutRequestElement);

		// Call the event if any.
		if (ProviderEvents?.OnLogoutRequestReceived != null)
		{
			ProviderEvents.OnLogoutRequestReceived(HttpContextAccessor.HttpContext, logoutRequest, relayState);
		}

		// The time check follows the signature check and the event, so a request outside its
		// window still reaches OnLogoutRequestReceived before it is rejected.
		CheckWithinTimePeriod(logoutRequest);

		// Retrieve the latest user SSO session for this partner.
		if (!ProviderSessionState.SsoSessions.ContainsKey(PartnerProviderConfiguration.Name))
		{
			// A missing session is only logged; processing continues so that a logout response can
			// still be sent.
			logger.LogDebug("There is no SSO session to partner {0} to logout.", PartnerProviderConfiguration.Name);
		}

		// Allocate a correlation ID.
		var correlationID = RandomNumber.GenerateBase64UrlEncodedRandomString(32);

		// Save the pending state.
		ProviderSessionState.PendingResponseStates[correlationID] = new PendingResponseState
		{
			CorrelationID = correlationID,
			PartnerName = PartnerProviderConfiguration.Name,
			Action = PendingAction.SendLogoutResponse,
			RelayState = relayState,
			InResponseTo = logoutRequest.ID
		};

		// Check if all user sessions should be cleared.
		if (PartnerProviderConfiguration.DisableClearAllSessionsOnLogout)
		{
			// Only clear the user's identity provider session (if any) for this SSO user.
			var ssoSessionState = GetSsoSessionState(PartnerProviderConfiguration.Name, logoutRequest.NameID, logoutRequest.SessionIndexes);

			// With clear-all disabled, only the session matching the request's NameID and session
			// indexes exactly is removed; no match leaves every session in place.
			if (ssoSessionState != null)
			{
				ProviderSessionState.RemoveSsoSessionState(ssoSessionState);
			}
			else
			{
				logger.LogDebug("There is no matching SSO session state with this NameID and session index.");
			}
		}
		else
		{
			// Clear the identity provider session (if any) associated with this user.
			// Remove all SSO sessions to the partner provider as this could be a global logout.
			ProviderSessionState.RemoveSsoSessionState(PartnerProviderConfiguration.Name);
		}

		// The reason comes from the parsed request, before any event changes.
		return (correlationID, logoutRequest.Reason);
	}

	/// <summary>
	/// Handles an incoming logout response: verify signature, parse, raise the event, then match it
	/// to a pending ReceiveLogoutResponse state by InResponseTo and remove that state so it can
	/// match only once.
	/// </summary>
	internal async Task ProcessLogoutResponseAsync(XmlElement logoutResponseElement, string signatureAlgorithm,
		string signature, string relayState)
	{
		await VerifyLogoutResponseSignatureAsync(logoutResponseElement, signatureAlgorithm, signature);

		// Parse the response.
		LogoutResponse logoutResponse = new LogoutResponse(logoutResponseElement);

		// Call the event if any.
		if (ProviderEvents?.OnLogoutResponseReceived != null)
		{
			ProviderEvents.OnLogoutResponseReceived(HttpContextAccessor.HttpContext, logoutResponse, relayState);
		}

		// Lookup the corresponding pending state.
		var pendingResponseState = ProviderSessionState.GetPendingResponseState(PendingAction.ReceiveLogoutResponse, logoutResponse.InResponseTo);

		// An unmatched response, for example one answering an unknown ID or arriving a second
		// time, throws unless the partner disables the pending check, in which case it is logged
		// and ignored.
		if (pendingResponseState == null)
		{
			// Unknown pending logout response.
			var message = "A logout response was unexpectedly received.";

			// Log or throw an exception depending on settings.
			if (PartnerProviderConfiguration.DisablePendingLogoutCheck)
			{
				logger.LogDebug(message);
				return;
			}

			throw new SamlProtocolException(message);
		}

		// Delete the pending response state.
		ProviderSessionState.PendingResponseStates.Remove(pendingResponseState.CorrelationID);

		// A non-success status throws with the status attached, unless the partner asks for it to
		// be logged and ignored.
		if (!logoutResponse.IsSuccess())
		{
			// The status code indicates a logout failure.
			if (PartnerProviderConfiguration.DisableLogoutResponseStatusCheck)
			{
				// Log the error but carry on anyway.
				logger.LogDebug("The logout response status code indicates a failure but logout will continue.");
			}
			else
			{
				throw new SamlErrorStatusException($"An error logout response status ({logoutResponse.Status.StatusCode}) was received.", logoutResponse.Status);
			}
		}
	}

	/// <summary>
	/// Finds the partner session whose stored NameID value and session index list both equal those
	/// given, or returns null.
	/// </summary>
	internal SsoSessionState GetSsoSessionState(string partnerName, NameID nameID, IList<SessionIndex> sessionIndexes)
	{
		if (!ProviderSessionState.SsoSessions.ContainsKey(partnerName))
		{
			return null;
		}

		List<string> sessionIndexValues = new List<string>();

		if (sessionIndexes != null && sessionIndexes.Count > 0)
		{
			// A null or empty list stays an empty list, so it then matches only sessions that
			// stored no session indexes.
			sessionIndexValues = sessionIndexes.Select(s => s.Index).ToList();
		}

		foreach (SsoSessionState ssoSessionState in ProviderSessionState.SsoSessions[partnerName])
		{
			string currentNameIDValue = null;

			if (!string.IsNullOrEmpty(ssoSessionState.NameID))
			{
				// Only the NameID's Name value is compared; Format and qualifiers in the stored
				// XML are ignored.
				currentNameIDValue = new NameID(ssoSessionState.NameID.CreateDocument().DocumentElement).Name;
			}

			// Match the Name ID and Session Indexes.
			if (currentNameIDValue == nameID?.Name &&
				ssoSessionState.SessionIndexes.SequenceEqual(sessionIndexValues))
			{
				// Example: a request with NameID "alice" and indexes ["s1","s2"] matches a stored
				// session for alice with ["s1","s2"], but not ["s2","s1"] or ["s1"], as
				// SequenceEqual is order-sensitive.
				return ssoSessionState;
			}
		}

		return null;
	}

	/// <summary>
	/// Signs the element and inserts the signature right after its SAML Issuer child. Any error,
	/// including a missing Issuer, is rethrown as one SamlSignatureException wrapping the cause.
	/// </summary>
	internal void GenerateXmlSignature(XmlElement unsignedElement, AsymmetricAlgorithm signingKey, 
			string digestAlgorithm, string signatureAlgorithm, string inclusiveNamespacesPrefixList,
			X509Certificate2 x509Certificate)
	{
		try
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("Signing XML: " + unsignedElement.OuterXml);
				logger.LogDebug("Digest algorithm: " + digestAlgorithm);
				logger.LogDebug("Signature algorithm: " + signatureAlgorithm);

				if (x509Certificate != null)
				{
					logger.LogDebug($"Signature certificate subject: {x509Certificate.Subject}, serial number: {x509Certificate.SerialNumber}, thumbprint: {x509Certificate.Thumbprint}");
				}
			}

			// The inclusive namespace prefix list is passed to the signature generator; every
			// caller here passes "#default samlp saml ds xs xsi".
			var signatureElement = XmlSignature.Generate(unsignedElement, signingKey, digestAlgorithm,
								signatureAlgorithm, inclusiveNamespacesPrefixList, x509Certificate);

			// Add the signature element after the issuer element so ready for inserting into a protocol element.
			XmlElement issuerElement = unsignedElement.GetChildElement("Issuer", "urn:oasis:names:tc:SAML:2.0:assertion");

			if (issuerElement == null)
			{
				throw new SamlSignatureException("The signature cannot be added as the XML doesn't include an Issuer.");
			}

			// The signature is placed after Issuer, the position the SAML schema expects for a
			// protocol message's Signature.
			issuerElement.ParentNode.InsertAfter(signatureElement, issuerElement);

			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("Signed XML: " + unsignedElement.OuterXml);
			}
		}
		catch (Exception exception)
		{
			// This catch also wraps the "doesn't include an Issuer" exception thrown above, so
			// that one reaches callers as an inner exception.
			throw new SamlSignatureException("Failed to generate XML signature.", exception);
		}
	}

	/// <summary>
	/// Verifies the XML signature with the certificate's public key, or with a null key when no
	/// certificate is given. On failure at debug level, it logs the embedded certificate's details
	/// to help find a certificate mismatch.
	/// </summary>
	internal async Task<bool> VerifyXmlSignatureAsync(XmlElement signedElement, X509Certificate2 x509Certificate)
	{
		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Verifying signed XML: " + signedElement.OuterXml);

			if (x509Certificate != null)
			{
				logger.LogDebug($"Signature certificate subject: {x509Certificate.Subject}, serial number: {x509Certificate.SerialNumber}, thumbprint: {x509Certificate.Thumbprint}");
			}
		}

		bool verified = false;

		// The null-conditional gives a null key when no certificate is given, and using accepts
		// null.
		using (var publicKey = x509Certificate?.GetPublicAsymmetricAlgorithm())
		{
			verified = XmlSignature.Verify(signedElement, publicKey);
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug($"XML signature verified: {verified}");

			if (!verified)
			{
				// The embedded certificate is loaded only for this log entry and is disposed right
				// after.
				var embeddedCertificate = XmlSecurityUtility.GetCertificate(signedElement);

				if (embeddedCertificate != null)
				{
					using (var certificate = await CertificateLoader.LoadCertificateFromBytesAsync(embeddedCertificate))
					{
						logger.LogDebug($"Signature embedded certificate subject: {certificate.Subject}, serial number: {certificate.SerialNumber}, thumbprint: {certificate.Thumbprint}");
					}
				}
				else
				{
					logger.LogDebug("The XML signature doesn't include an embedded X.509 certificate.");
				}
			}
		}

		return verified;
	}

	/// <summary>
	/// Encrypts the element for the holder of the key-encrypting key, passing the algorithms,
	/// digest and mask generation function to the encryption service. Any error becomes a
	/// SamlEncryptionException wrapping the cause.
	/// </summary>
	internal XmlElement EncryptXml(XmlElement plainTextElement, AsymmetricAlgorithm keyEncryptingKey,
		string keyEncryptionAlgorithm, string dataEncryptionAlgorithm, X509Certificate2 x509Certificate,
		string digestMethod, string maskGenerationFunction)
	{
		try
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("Encrypting XML: " + plainTextElement.OuterXml);
			}

			var encryptedElement =
				XmlEncryption.Encrypt(plainTextElement, keyEncryptingKey, keyEncryptionAlgorithm, dataEncryptionAlgorithm, x509Certificate, digestMethod, maskGenerationFunction);

			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("Encrypted XML: " + encryptedElement.OuterXml);
			}

			return encryptedElement;
		}
		catch (Exception exception)
		{
			throw new SamlEncryptionException("Failed to encrypt XML.", exception);
		}
	}

	/// <summary>
	/// Inverse of EncryptXml: the encrypted key elements and the private key are passed through to
	/// the decryption service, and any error becomes a SamlEncryptionException wrapping the cause.
	/// </summary>
	internal XmlElement DecryptXml(XmlElement encryptedElement, IEnumerable<XmlElement> encryptedKeyElements,
		AsymmetricAlgorithm keyDecryptingKey, string keyEncryptionAlgorithm, string dataEncryptionAlgorithm)
	{
		try
		{
			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("Decrypting XML: " + encryptedElement.OuterXml);
			}

			var plainTextElement = XmlEncryption.Decrypt(encryptedElement, encryptedKeyElements, keyDecryptingKey, keyEncryptionAlgorithm, dataEncryptionAlgorithm);

			if (logger.IsEnabled(LogLevel.Debug))
			{
				logger.LogDebug("Decrypted XML: " + plainTextElement.OuterXml);
			}

			return plainTextElement;
		}
		catch (Exception exception)
		{
			throw new SamlEncryptionException("Failed to decrypt XML.", exception);
		}
	}

	/// <summary>
	/// Sends a message over the named binding URI. Only HTTP-Redirect uses key and
	/// signatureAlgorithm; any URI other than the four handled throws a configuration exception.
	/// </summary>
	internal async Task SendMessageAsync(string destinationUrl, string binding, XmlElement messageElement, 
			bool isResponse, string relayState, AsymmetricAlgorithm key, string signatureAlgorithm)
	{
		switch (binding)
		{
			case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect":
				// The Redirect binding gets the key so that it can sign the encoded query string;
				// a null key means no signature.
				await HttpRedirectBinding.SendMessageAsync(destinationUrl, messageElement.OuterXml,
					isResponse, relayState, key, signatureAlgorithm);
				break;

			case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST":
				// POST sends the XML as given, so any signature must already be inside it.
				await HttpPostBinding.SendMessageAsync(destinationUrl, messageElement.OuterXml,
					isResponse, relayState);
				break;

			case "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Artifact":
				logger.LogDebug("Constructing a SAML artifact.");

				// Build the artifact.
				HttpArtifactType4 httpArtifact = new HttpArtifactType4();

				// The source ID comes from the local provider name and the message handle is
				// created new for each send, giving a new artifact string each time.
				httpArtifact.SourceID = HttpArtifactType4.CreateSourceId(LocalProviderConfiguration.Name);
				httpArtifact.MessageHandle = HttpArtifactType4.CreateMessageHandle();

				// Cache the artifact to the message.
				await ArtifactCache.AddAsync(httpArtifact.ToString(), messageElement.OuterXml,
					DateTime.UtcNow + defaultArtifactCacheTimeSpan);

				// The message is cached before the artifact is sent, so it is already there when
				// the partner's ArtifactResolve arrives at ProcessArtifactResolveAsync.
				await HttpArtifactBinding.SendArtifactAsync(destinationUrl,
					GetArtifactEncoding(), httpArtifact, relayState);
				break;

			case "urn:oasis:names:tc:SAML:2.0:bindings:SOAP":
				// SOAP is handled as a reply on the current connection, so destinationUrl is not
				// used.
				await SoapBinding.SendResponseAsync(messageElement.OuterXml);
				break;

			default:
				// The binding URIs are compared exactly, so a URI in a different case lands here.
				throw new SamlConfigurationException("The SSO binding type " + binding + " is invalid.");
		}
	}

	/// <summary>
	/// Rejects anything that is not an ArtifactResolve before schema validation, so the schema
	/// errors always concern the expected message type.
	/// </summary>
	internal void ValidateArtifactResolve(XmlElement artifactResolveElement)
	{
		if (!ArtifactResolve.IsValid(artifactResolveElement))
		{
			throw new SamlProtocolException("A SAML artifact resolve was expected. Instead " + artifactResolveElement.Name + " was received.");
		}

		// Validate against the SAML XML Schemas prior to processing.
		ValidateXml(artifactResolveElement);
	}

	/// <summary>
	/// Answers a partner's ArtifactResolve: verify signature, parse, take the cached message for
	/// the artifact, wrap it in a Success ArtifactResponse, sign if required and send it back over
	/// SOAP.
	/// </summary>
	internal async Task ProcessArtifactResolveAsync(XmlElement artifactResolveElement)
	{
		// Verify the signature if required.
		await VerifyArtifactResolveSignatureAsync(artifactResolveElement);

		// Parse the request.
		ArtifactResolve artifactResolve = new ArtifactResolve(artifactResolveElement);

		// Call the event if any.
		if (ProviderEvents?.OnArtifactResolveReceived != null)
		{
			ProviderEvents.OnArtifactResolveReceived(HttpContextAccessor.HttpContext, artifactResolve);
		}

		// The lookup goes through RemoveAsync on the value the partner sent; a null or empty
		// result raises the exception below.
		var artifact = await ArtifactCache.RemoveAsync(artifactResolve.Artifact.ArtifactValue);

		// Check if there's an associated artifact.
		if (string.IsNullOrEmpty(artifact))
		{
			throw new SamlProtocolException("The SAML artifact is unknown.");
		}

		// Build the response.
		ArtifactResponse artifactResponse = new ArtifactResponse();

		artifactResponse.InResponseTo = artifactResolve.ID;

		artifactResponse.Issuer = new Issuer
		{
			Name = LocalProviderConfiguration.Name,
			Format = PartnerProviderConfiguration.IssuerFormat,
			NameQualifier = PartnerProviderConfiguration.IssuerQualifier
		};

		artifactResponse.Status = new Status("urn:oasis:names:tc:SAML:2.0:status:Success", null);
		// The cached XML text is parsed back into an element and placed inside the response.
		artifactResponse.SamlMessage = artifact.CreateDocument().DocumentElement;

		// Call the event if any.
		if (ProviderEvents?.OnArtifactResponseCreated != null)
		{
			artifactResponse = ProviderEvents.OnArtifactResponseCreated(HttpContextAccessor.HttpContext, artifactResponse);
		}

		var artifactResponseElement = artifactResponse.ToXml();

		// Sign the artifact response if required.
		if (PartnerProviderConfiguration.SignArtifactResponse)
		{
			logger.LogDebug("Signing the artifact response.");

			using (var localProviderX509SignatureCertificates = await GetLocalProviderSignatureCertificatesAsync())
			{
				// Get the first certificate and use the private key to sign.
				X509Certificate2 x509Certificate = localProviderX509SignatureCertificates.List[0];

				using (AsymmetricAlgorithm privateKey = x509Certificate.GetPrivateAsymmetricAlgorithm())
				{
					GenerateXmlSignature(artifactResponseElement, privateKey,
						PartnerProviderConfiguration.DigestAlgorithm, PartnerProviderConfiguration.SignatureAlgorithm,
						"#default samlp saml ds xs xsi", x509Certificate);
				}
			}
		}

		// The send event runs after signing, so anything it changes in the XML is not covered by
		// the signature.
		if (ProviderEvents?.OnSendMessage != null)
		{
			artifactResponseElement = ProviderEvents.OnSendMessage(HttpContextAccessor.HttpContext, artifactResponseElement);
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Artifact response: " + artifactResponseElement.OuterXml);
		}

		// Send the artifact response.
		await SoapBinding.SendResponseAsync(artifactResponseElement.OuterXml);
	}

	/// <summary>
	/// Fetches the message behind an artifact: build an ArtifactResolve, sign it if required, send
	/// it to the partner's resolution URL over SOAP, then check, validate, verify and return the
	/// message inside the ArtifactResponse.
	/// </summary>
	private async Task<XmlElement> ResolveArtifactAsync(string artifact)
	{
		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Resolving the artifact: " + artifact);
		}

		var httpArtifact = new HttpArtifactType4(artifact);

		// Must come before the first PartnerProviderConfiguration read below, which uses the
		// partner configuration in force after this call.
		await IdentifyArtifactSourceAsync(httpArtifact);

		logger.LogDebug("Constructing an artifact resolve request.");

		// Without a resolution URL there is nowhere to send the resolve request, so this throws
		// before any message is built.
		if (string.IsNullOrEmpty(PartnerProviderConfiguration.ArtifactResolutionServiceUrl))
		{
			throw new SamlConfigurationException("An artifact resolution service URL for the partner provider " + PartnerProviderConfiguration.Name + " hasn't been configured.");
		}

		ArtifactResolve artifactResolve = new ArtifactResolve();

		artifactResolve.Destination = ToAbsoluteUrl(PartnerProviderConfiguration.ArtifactResolutionServiceUrl);

		artifactResolve.Issuer = new Issuer
		{
			Name = LocalProviderConfiguration.Name,
			Format = PartnerProviderConfiguration.IssuerFormat,
			NameQualifier = PartnerProviderConfiguration.IssuerQualifier
		};

		// The artifact is written back from its parsed form, not copied from the raw input string.
		artifactResolve.Artifact = new Artifact { ArtifactValue = httpArtifact.ToString() };

		if (ProviderEvents?.OnArtifactResolveCreated != null)
		{
			artifactResolve = ProviderEvents.OnArtifactResolveCreated(HttpContextAccessor.HttpContext, artifactResolve);
		}
		
		var artifactResolveElement = artifactResolve.ToXml();

		// Sign the artifact resolve request if required.
		if (PartnerProviderConfiguration.SignArtifactResolve)
		{
			logger.LogDebug("Signing the artifact resolve request.");

			using (var localProviderX509SignatureCertificates = await GetLocalProviderSignatureCertificatesAsync())
			{
				// Get the first certificate and use the private key to sign.
				X509Certificate2 x509Certificate = localProviderX509SignatureCertificates.List[0];

				using (AsymmetricAlgorithm asymmetricAlgorithm = x509Certificate.GetPrivateAsymmetricAlgorithm())
				{
					GenerateXmlSignature(artifactResolveElement, asymmetricAlgorithm,
						PartnerProviderConfiguration.DigestAlgorithm, PartnerProviderConfiguration.SignatureAlgorithm,
						"#default samlp saml ds xs xsi", x509Certificate);
				}
			}
		}

		if (ProviderEvents?.OnSendMessage != null)
		{
			artifactResolveElement = ProviderEvents.OnSendMessage(HttpContextAccessor.HttpContext, artifactResolveElement);
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Artifact resolve request: " + artifactResolveElement.OuterXml);
		}

		// The same URL goes through ToAbsoluteUrl again for the SOAP call as for the Destination
		// above.
		var receiveResult = await SoapBinding.SendRequestReceiveResponseAsync(ToAbsoluteUrl(PartnerProviderConfiguration.ArtifactResolutionServiceUrl), 
											artifactResolveElement.OuterXml);

		var artifactResponseElement = receiveResult.Message.CreateDocument().DocumentElement;

		// The receive event can replace the element before any type, schema or signature check.
		if (ProviderEvents?.OnReceiveMessage != null)
		{
			artifactResponseElement = ProviderEvents.OnReceiveMessage(HttpContextAccessor.HttpContext, artifactResponseElement);
		}

		// The root must be an ArtifactResponse before the schema check, so a wrong reply fails
		// with a clear message.
		if (!ArtifactResponse.IsValid(artifactResponseElement))
		{
			throw new SamlProtocolException("A SAML artifact response was expected. Instead " + artifactResponseElement.Name + " was received.");
		}

		if (logger.IsEnabled(LogLevel.Debug))
		{
			logger.LogDebug("Artifact response: " + artifactResponseElement.OuterXml);
		}

		// Validate against the SAML XML Schemas prior to processing.
		ValidateXml(artifactResponseElement);

		// Verify the signature if required.
		await VerifyArtifactResponseSignatureAsync(artifactResponseElement);

		// Parse the response.
		ArtifactResponse artifactResponse = new ArtifactResponse(artifactResponseElement);

		if (ProviderEvents?.OnArtifactResponseReceived != null)
		{
			ProviderEvents.OnArtifactResponseReceived(HttpContextAccessor.HttpContext, artifactResponse);
		}

		// Check the artifact response status.
		if (!artifactResponse.IsSuccess())
		{
			// Only a Success status continues; any other throws with the partner's status
			// attached.
			throw new SamlErrorStatusException($"An error artifact response status ({artifactResponse.Status.StatusCode}) was received.", artifactResponse.Status);
		}

		logger.LogDebug("The artifact response status is success.");

		// Extract the SAML message from the artifact response.
		if (artifactResponse.SamlMessage == null)
		{
			throw new SamlProtocolException("The artifact response doesn't include a SAML message.");
		}

		// The inner message is returned as is; ReceiveMessageAsync turns it into text for its
		// callers.
		return artifactResponse.SamlMessage;
	}

	/// <summary>
	/// Parses the partner's encoding name into ArtifactEncoding. Enum.TryParse is case-sensitive
	/// here and also accepts numeric strings; null or an unknown name throws.
	/// </summary>
	private ArtifactEncoding GetArtifactEncoding()
	{
		if (!Enum.TryParse(PartnerProviderConfiguration.ArtifactEncoding, out ArtifactEncoding artifactEncoding))
		{
			throw new SamlConfigurationException("The value " + PartnerProviderConfiguration.ArtifactEncoding +
				" is not a valid artifact encoding.");
		}

		return artifactEncoding;
	}

	/// <summary>
	/// Checks a received ArtifactResolve only when the partner requires signing: it must be signed,
	/// use allowed algorithms and verify against the configured or embedded certificate.
	/// </summary>
	private async Task VerifyArtifactResolveSignatureAsync(XmlElement artifactResolveElement)
	{
		// Check if the artifact resolve request should be signed.
		if (!PartnerProviderConfiguration.WantArtifactResolveSigned)
		{
			return;
		}

		logger.LogDebug("Verifying the artifact resolve request signature.");

		// Check if the request is unsigned.
		if (!artifactResolveElement.IsSigned())
		{
			throw new SamlSignatureException("The artifact resolve request isn't signed.");
		}

		// Check the digest and signature algorithms used.
		CheckDigestAndSignatureAlgorithms(artifactResolveElement);

		if (PartnerProviderConfiguration.UseEmbeddedCertificate)
		{
			logger.LogDebug("The embedded certificate is being used for the signature verification.");
		}

		// With UseEmbeddedCertificate no certificates are loaded and the null list makes
		// verification use the certificate inside the XML.
		using (var partnerProviderSignatureCertificates = !PartnerProviderConfiguration.UseEmbeddedCertificate ?
			       await GetPartnerProviderSignatureCertificatesAsync() : null)
		{
			// Verify the signed XML.
			if (!await VerifyMessageSignatureAsync(artifactResolveElement, partnerProviderSignatureCertificates?.List))
			{
				throw new SamlSignatureException("The artifact resolve request signature failed to verify.");
			}
		}

		logger.LogDebug("The artifact resolve request signature verified.");
	}

	/// <summary>
	/// Same steps as VerifyArtifactResolveSignatureAsync, applied to the ArtifactResponse returned
	/// by the partner and driven by WantArtifactResponseSigned.
	/// </summary>
	private async Task VerifyArtifactResponseSignatureAsync(XmlElement artifactResponseElement)
	{
		// Check if the artifact response should be signed.
		if (!PartnerProviderConfiguration.WantArtifactResponseSigned)
		{
			return;
		}

		// Check if the response is unsigned.
		if (!artifactResponseElement.IsSigned())
		{
			throw new SamlSignatureException("The artifact response isn't signed.");
		}

		logger.LogDebug("Verifying the artifact response signature.");

		// Check the digest and signature algorithms used.
		CheckDigestAndSignatureAlgorithms(artifactResponseElement);

		if (PartnerProviderConfiguration.UseEmbeddedCertificate)
		{
			logger.LogDebug("The embedded certificate is being used for the signature verification.");
		}

		// Check if the embedded certificate is to be used.
		using (var partnerProviderSignatureCertificates = !PartnerProviderConfiguration.UseEmbeddedCertificate ? 
			       await GetPartnerProviderSignatureCertificatesAsync() : null)
		{
			if (!await VerifyMessageSignatureAsync(artifactResponseElement, partnerProviderSignatureCertificates?.List))
			{
				throw new SamlSignatureException("The artifact response signature failed to verify.");
			}
		}

		logger.LogDebug("The artifact response signature verified.");
	}

	/// <summary>
	/// Only the one SHA-1 digest URI is matched, by exact string comparison.
	/// </summary>
	private bool IsSha1DigestAlgorithm(string digestAlgorithm)
	{
		if (digestAlgorithm == "http://www.w3.org/2000/09/xmldsig#sha1")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// The three SHA-1 signature URIs are matched exactly; any other URI, including one in a
	/// different case, counts as not SHA-1.
	/// </summary>
	private bool IsSha1SignatureAlgorithm(string signatureAlgorithm)
	{
		if (signatureAlgorithm == "http://www.w3.org/2000/09/xmldsig#rsa-sha1" ||
			signatureAlgorithm == "http://www.w3.org/2007/05/xmldsig-more#sha1-rsa-MGF1" ||
			signatureAlgorithm == "http://www.w3.org/2001/04/xmldsig-more#ecdsa-sha1")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Rejects a logout request outside its valid time window, allowing the partner's clock skew,
	/// unless the partner turns the check off.
	/// </summary>
	private void CheckWithinTimePeriod(LogoutRequest logoutRequest)
	{
		// Check if the time period check has been disabled.
		if (PartnerProviderConfiguration.DisableTimePeriodCheck)
		{
			return;
		}

		if (!logoutRequest.IsWithinTimePeriod(PartnerProviderConfiguration.ClockSkew))
		{
			throw new SamlProtocolException("The logout request is outside the valid time period.");
		}
	}

	private static bool LoggedStartup()
	{
		// Exchange stores 1 and returns the old value atomically, so across threads just the first
		// caller sees 0 and gets false; every later call gets true.
		return Interlocked.Exchange(ref loggedStartup, Convert.ToInt32(true)) != Convert.ToInt32(false);
	}
}
