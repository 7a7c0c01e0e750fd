/*
 * Holds string constants for the SAML configuration vocabulary: one nested class of attribute
 * names, one of element names and one namespace URI. Each name's value is spelled exactly as its
 * identifier. The class is internal and static, so these names are shared only inside this
 * assembly and need no instance. Being const, each value is copied into the code that references
 * it at compile time, so changing a value means rebuilding that code.
 */
namespace ComponentSpace.SAML2.Configuration
{
	/// <summary>
	/// Defines the configuration IDs.
	/// </summary>
	internal static class ConfigurationIDs
	{
		/// <summary>
		/// Defines the attribute names.
		/// </summary>
		public static class AttributeNames
		{
			/// <summary>
			/// Entries are kept in alphabetical order, ignoring letter case. A new name goes in its
			/// sorted position, with the identifier and the string spelled the same.
			/// </summary>
			public const string AssertionConsumerServiceUrl = "AssertionConsumerServiceUrl";
			public const string AssertionLifeTime = "AssertionLifeTime";
			public const string AuthnContext = "AuthnContext";
			public const string AuthnContextComparison = "AuthnContextComparison";
			public const string ClockSkew = "ClockSkew";
			public const string DataEncryptionMethod = "DataEncryptionMethod";
			public const string Description = "Description";
			public const string DigestMethod = "DigestMethod";
			/// <summary>
			/// The sort order groups the twelve Disable-prefixed names together here, from
			/// DisableAssertionReplayCheck to DisableTimePeriodCheck.
			/// </summary>
			public const string DisableAssertionReplayCheck = "DisableAssertionReplayCheck";
			public const string DisableAudienceRestrictionCheck = "DisableAudienceRestrictionCheck";
			public const string DisableAuthnContextCheck = "DisableAuthnContextCheck";
			public const string DisableDestinationCheck = "DisableDestinationCheck";
			public const string DisableIdPInitiatedSso = "DisableIdPInitiatedSso";
			public const string DisableInboundLogout = "DisableInboundLogout";
			public const string DisableInResponseToCheck = "DisableInResponseToCheck";
			public const string DisableLogoutResponseStatusCheck = "DisableLogoutResponseStatusCheck";
			public const string DisableOutboundLogout = "DisableOutboundLogout";
			public const string DisablePendingLogoutCheck = "DisablePendingLogoutCheck";
			public const string DisableRecipientCheck = "DisableRecipientCheck";
			public const string DisableTimePeriodCheck = "DisableTimePeriodCheck";
			public const string EncryptAssertion = "EncryptAssertion";
			public const string EncryptLogoutNameID = "EncryptLogoutNameID";
			/// <summary>
			/// FileName, Key, Password, SerialNumber, StoreLocation, StoreName, String, SubjectName
			/// and Thumbprint line up with the inputs of the ICertificateLoader methods and with
			/// X509FindType search kinds.
			/// </summary>
			public const string FileName = "FileName";
			public const string ForceAuthn = "ForceAuthn";
			public const string IssuerFormat = "IssuerFormat";
			public const string Key = "Key";
			public const string KeyEncryptionMethod = "KeyEncryptionMethod";
			public const string LogoutRequestLifeTime = "LogoutRequestLifeTime";
			public const string Name = "Name";
			public const string NameIDFormat = "NameIDFormat";
			public const string OverridePendingAuthnRequest = "OverridePendingAuthnRequest";
			public const string Password = "Password";
			public const string ProviderName = "ProviderName";
			public const string RelayState = "RelayState";
			public const string ReloadOnConfigurationChange = "ReloadOnConfigurationChange";
			public const string ResolveToHttps = "ResolveToHttps";
			public const string SerialNumber = "SerialNumber";
			/// <summary>
			/// SignatureMethod sorts between SignAssertion and SignAuthnRequest because the order
			/// ignores case. Once A and a compare equal, the t in Signat comes before the u in
			/// SignAu.
			/// </summary>
			public const string SignAssertion = "SignAssertion";
			public const string SignatureMethod = "SignatureMethod";
			public const string SignAuthnRequest = "SignAuthnRequest";
			public const string SignLogoutRequest = "SignLogoutRequest";
			public const string SignLogoutResponse = "SignLogoutResponse";
			public const string SignSAMLResponse = "SignSAMLResponse";
			/// <summary>
			/// The Single entries follow every Sign entry because g sorts before n.
			/// </summary>
			public const string SingleLogoutServiceBinding = "SingleLogoutServiceBinding";
			public const string SingleLogoutServiceResponseUrl = "SingleLogoutServiceResponseUrl";
			public const string SingleLogoutServiceUrl = "SingleLogoutServiceUrl";
			public const string SingleSignOnServiceBinding = "SingleSignOnServiceBinding";
			public const string SingleSignOnServiceUrl = "SingleSignOnServiceUrl";
			public const string StoreLocation = "StoreLocation"; 
			public const string StoreName = "StoreName";
			/// <summary>
			/// Because this constant is named String, the simple name String inside AttributeNames
			/// resolves to this constant rather than the System.String type. Code in this class
			/// must therefore use the keyword string for the type.
			/// </summary>
			public const string String = "String";
			public const string SubjectName = "SubjectName";
			public const string Thumbprint = "Thumbprint";
			public const string Type = "Type";
			public const string Use = "Use";
			public const string UseEmbeddedCertificate = "UseEmbeddedCertificate";
			public const string ValidateMessagesAgainstSchema = "ValidateMessagesAgainstSchema";
			/// <summary>
			/// The nine Want-prefixed names are grouped together here by the sort order, from
			/// WantAssertionEncrypted to WantSignatureMethod.
			/// </summary>
			public const string WantAssertionEncrypted = "WantAssertionEncrypted";
			public const string WantAssertionOrResponseSigned = "WantAssertionOrResponseSigned";
			public const string WantAssertionSigned = "WantAssertionSigned";
			public const string WantAuthnRequestSigned = "WantAuthnRequestSigned";
			public const string WantDigestMethod = "WantDigestMethod";
			public const string WantLogoutRequestSigned = "WantLogoutRequestSigned";
			public const string WantLogoutResponseSigned = "WantLogoutResponseSigned";
			public const string WantSAMLResponseSigned = "WantSAMLResponseSigned";
			public const string WantSignatureMethod = "WantSignatureMethod";
		}

		/// <summary>
		/// Defines the element names.
		/// </summary>
		public static class ElementNames
		{
			/// <summary>
			/// Element names follow the same rules as the attribute names: alphabetical order, with
			/// each value equal to its identifier.
			/// </summary>
			public const string Certificate = "Certificate";
			public const string IdentityProvider = "IdentityProvider";
			public const string LocalCertificates = "LocalCertificates";
			public const string PartnerCertificates = "PartnerCertificates";
			/// <summary>
			/// PartnerIdentityProvider and PartnerIdentityProviders differ only by the final s, as
			/// do the PartnerServiceProvider pair and the SAMLConfiguration pair. Picking the wrong
			/// one of a pair still compiles.
			/// </summary>
			public const string PartnerIdentityProvider = "PartnerIdentityProvider";
			public const string PartnerIdentityProviders = "PartnerIdentityProviders";
			public const string PartnerServiceProvider = "PartnerServiceProvider";
			public const string PartnerServiceProviders = "PartnerServiceProviders";
			public const string SAMLConfiguration = "SAMLConfiguration";
			public const string SAMLConfigurations = "SAMLConfigurations";
			public const string ServiceProvider = "ServiceProvider";
		}

		/// <summary>
		/// Defines the namespace URIs.
		/// </summary>
		public static class NamespaceURIs
		{
			// XML namespace URIs.
			public const string Configuration = "urn:componentspace:SAML:2.0:configuration";
		}
	}
}
