using Newtonsoft.Json;
using System.ComponentModel;
using System.Security.Cryptography.Xml;

namespace ComponentSpace.Saml2.Configuration
{
	/// <summary>
	/// Represents the partner provider configuration base class.
	/// </summary>
	public abstract class PartnerProviderConfiguration : ProviderConfiguration
	{
		private const string defaultArtifactEncoding = "Url";
		private const string defaultDigestAlgorithm = SignedXml.XmlDsigSHA256Url;
		private const string defaultSignatureAlgorithm = SignedXml.XmlDsigRSASHA256Url;
		private const string defaultKeyEncryptionAlgorithm = EncryptedXml.XmlEncRSAOAEPUrl;
		private const string defaultDataEncryptionAlgorithm = EncryptedXml.XmlEncAES256Url;
		private static readonly TimeSpan defaultLogoutRequestLifeTime = new TimeSpan(0, 3, 0);
		private static readonly TimeSpan defaultClockSkew = new TimeSpan(0, 3, 0);

		/// <summary>
		/// The partner processor certificates.
		/// </summary>
		public System.Collections.Generic.IList<Certificate> PartnerCertificates { get; set; }

		/// <summary>
		/// The single logout service URL.
		/// </summary>
		public string SingleLogoutServiceUrl { get; set; }

		/// <summary>
		/// The optional single logout service URL used for responses.
		/// </summary>
		public string SingleLogoutServiceResponseUrl { get; set; }

		/// <summary>
		/// The assertion consumer service binding.
		/// </summary>
		[DefaultValue("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST")]
		public string AssertionConsumerServiceBinding { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";

		/// <summary>
		/// The single logout service binding used to send single logout requests and responses.
		/// </summary>
		[DefaultValue("urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect")]
		public string SingleLogoutServiceBinding { get; set; } = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";

		/// <summary>
		/// The artifact resolution service URL used with SAML artifact binding.
		/// </summary>
		public string ArtifactResolutionServiceUrl { get; set; }

		/// <summary>
		/// The artifact resolution request sending and receiving encoding.
		/// </summary>
		[DefaultValue("Url")]
		public string ArtifactEncoding { get; set; } = defaultArtifactEncoding;

		/// <summary>
		/// True to sign the artifact resolve request.
		/// </summary>
		public bool SignArtifactResolve { get; set; }

		/// <summary>
		/// True to sign the artifact response.
		/// </summary>
		public bool SignArtifactResponse { get; set; }

		/// <summary>
		/// True to require the artifact resolve request be signed.
		/// </summary>
		public bool WantArtifactResolveSigned { get; set; }

		/// <summary>
		/// True to require the artifact response be signed.
		/// </summary>
		public bool WantArtifactResponseSigned { get; set; }

		/// <summary>
		/// The logout request life time.
		/// </summary>
		[DefaultValue(typeof(TimeSpan), "00:03:00")]
		public TimeSpan LogoutRequestLifeTime { get; set; } = defaultLogoutRequestLifeTime;

		/// <summary>
		/// True to sign the logout request.
		/// </summary>
		[DefaultValue(true)]
		public bool SignLogoutRequest { get; set; } = true;

		/// <summary>
		/// True to sign the logout response.
		/// </summary>
		[DefaultValue(true)]
		public bool SignLogoutResponse { get; set; } = true;

		/// <summary>
		/// True to require the logout request be signed.
		/// </summary>
		[DefaultValue(true)]
		public bool WantLogoutRequestSigned { get; set; } = true;

		/// <summary>
		/// True to require the logout response be signed.
		/// </summary>
		[DefaultValue(true)]
		public bool WantLogoutResponseSigned { get; set; } = true;

		/// <summary>
		/// True to encrypt the NameID in the logout request and to require the NameID be encrypted in the incoming logout request.
		/// </summary>
		public bool EncryptLogoutNameID { get; set; }

		/// <summary>
		/// The issuer format.
		/// </summary>
		public string IssuerFormat { get; set; }

		/// <summary>
		/// The issuer qualifier.
		/// </summary>
		public string IssuerQualifier { get; set; }

		/// <summary>
		/// The NameID format.
		/// </summary>
		public string NameIDFormat { get; set; }

		/// <summary>
		/// The NameID qualifier.
		/// </summary>
		public string NameIDQualifier { get; set; }
		
		/// <summary>
		/// The digest algorithm.
		/// </summary>
		[DefaultValue("http://www.w3.org/2001/04/xmlenc#sha256")]
		public string DigestAlgorithm { get; set; } = defaultDigestAlgorithm;

		/// <summary>
		/// The signature algorithm.
		/// </summary>
		[DefaultValue("http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")]
		public string SignatureAlgorithm { get; set; } = defaultSignatureAlgorithm;

		/// <summary>
		/// The key encryption algorithm.
		/// </summary>
		[DefaultValue("http://www.w3.org/2001/04/xmlenc#rsa-oaep-mgf1p")]
		public string KeyEncryptionAlgorithm { get; set; } = defaultKeyEncryptionAlgorithm;

		/// <summary>
		/// The required digest algorithm.
		/// </summary>
		public string WantDigestAlgorithm { get; set; }

		/// <summary>
		/// The required signature algorithm.
		/// </summary>
		public string WantSignatureAlgorithm { get; set; }

		/// <summary>
		/// The key encryption digest algorithm.
		/// </summary>
		public string KeyEncryptionDigestAlgorithm { get; set; }

		/// <summary>
		/// The key encryption mask generation function.
		/// </summary>
		public string KeyEncryptionMaskGenerationFunction { get; set; }

		/// <summary>
		/// The data encryption algorithm.
		/// </summary>
		[DefaultValue("http://www.w3.org/2001/04/xmlenc#aes256-cbc")]
		public string DataEncryptionAlgorithm { get; set; } = defaultDataEncryptionAlgorithm;

		/// <summary>
		/// The clock skew.
		/// </summary>
		[DefaultValue(typeof(TimeSpan), "00:03:00")]
		public TimeSpan ClockSkew { get; set; } = defaultClockSkew;

		/// <summary>
		/// True to sign with the embedded partner certificate instead of the local partner certificate referenced in the configuration.
		/// Note that the embedded certificate must match the configured partner certificate.
		/// </summary>
		public bool UseEmbeddedCertificate { get; set; }

		/// <summary>
		/// True to enable support for SHA1 to support partners that can't support SHA256.
		/// </summary>
		public bool EnableSha1Support { get; set; }

		/// <summary>
		/// True to disable destination check.
		/// </summary>
		public bool DisableDestinationCheck { get; set; }
		
		/// <summary>
		/// True to disable time period check.
		/// </summary>
		public bool DisableTimePeriodCheck { get; set; }

		/// <summary>
		/// True to disable inbound logout.
		/// </summary>
		public bool DisableInboundLogout { get; set; }

		/// <summary>
		/// True to disable outbound logout.
		/// </summary>
		public bool DisableOutboundLogout { get; set; }

		/// <summary>
		/// True to disable InResponseTo check.
		/// </summary>
		public bool DisableInResponseToCheck { get; set; }

		/// <summary>
		/// True to disable pending logout check.
		/// </summary>
		public bool DisablePendingLogoutCheck { get; set; }

        /// <summary>
        /// True to disable logout response status check.
        /// </summary>
        public bool DisableLogoutResponseStatusCheck { get; set; }

        /// <summary>
        /// True to disable clear all sessions on logout.
        /// </summary>
        public bool DisableClearAllSessionsOnLogout { get; set; }

		/// <summary>
		/// The attribute mapping rules.
		/// </summary>
		public System.Collections.Generic.IList<MappingRules.SamlMappingRule> MappingRules { get; set; }
	}
}
