/*
 * Collects the names that SAML assertion XML uses in one class: the assertion and XML encryption
 * namespace URIs, the prefix, element local names and attribute names. Several members alias
 * ProtocolNamespaces, Prefixes and AttributeNames, so a change in those classes carries over here
 * when the code is rebuilt.
 */
namespace ComponentSpace.Saml2.Assertions
{
	using System.Security.Cryptography.Xml;

	/// <summary>
	/// The namespaces, prefix, element names and attribute names of SAML assertions.
	/// </summary>
	internal static class SamlConst
	{
		public const string ASSERTION_NAMESPACE_URI = ProtocolNamespaces.AssertionNamespaceUri;
		public const string ASSERTION_PREFIX = Prefixes.Saml;
		/// <summary>
		/// EncryptedXml supplies the XML Encryption namespace, and EncryptedData and EncryptedKey
		/// below belong to it rather than to the assertion namespace.
		/// </summary>
		public const string XML_ENC_NAMESPACE_URI = EncryptedXml.XmlEncNamespaceUrl;

		public const string CONDITIONS_LOCAL_NAME = "Conditions";
		public const string ENCRYPTED_ASSERTION_LOCAL_NAME = "EncryptedAssertion";
		public const string ENCRYPTED_ATTRIBUTE_LOCAL_NAME = "EncryptedAttribute";
		public const string ENCRYPTED_DATA_LOCAL_NAME = "EncryptedData";
		public const string ENCRYPTED_ID_LOCAL_NAME = "EncryptedID";
		public const string ENCRYPTED_KEY_LOCAL_NAME = "EncryptedKey";
		public const string EVIDENCE_LOCAL_NAME = "Evidence";
		public const string ISSUER_LOCAL_NAME = "Issuer";
		public const string NAME_ID_LOCAL_NAME = "NameID";
		public const string NEW_ENCRYPTED_ID_LOCAL_NAME = "NewEncryptedID";
		public const string ONE_TIME_USE_LOCAL_NAME = "OneTimeUse";
		public const string PROXY_RESTRICTION_LOCAL_NAME = "ProxyRestriction";

		/// <summary>
		/// The attribute names follow; NameQualifier and SPNameQualifier alias AttributeNames, so
		/// the two classes cannot spell them differently.
		/// </summary>
		public const string COUNT_IDENTIFIER = "Count";
		public const string FORMAT_IDENTIFIER = "Format";
		public const string NAME_QUALIFIER_IDENTIFIER = AttributeNames.NameQualifier;
		public const string SP_NAME_QUALIFIER_IDENTIFIER = AttributeNames.SpNameQualifier;
		public const string SP_PROVIDED_ID_IDENTIFIER = "SPProvidedID";
		public const string NOT_BEFORE_IDENTIFIER = "NotBefore";
		public const string NOT_ON_OR_AFTER_IDENTIFIER = "NotOnOrAfter";
	}
}
