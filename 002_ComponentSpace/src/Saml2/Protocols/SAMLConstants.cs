/*
 * Gives the SAML version, namespace URIs, prefixes, element names, attribute names and a few fixed
 * values upper-case constant names, mostly by aliasing members of the SAML class. Code using these
 * names and code using SAML directly therefore refer to the same strings.
 */
using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.Protocols
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The SAML names, URIs and values, joined to those that <see cref="SAML"/> holds.
	/// </summary>
	internal static class SAMLConstants
	{
		public const string VERSION_2 = SAML.Version;

		/// <summary>
		/// NAMESPACE_ASSERTION and NAMESPACE_URI_ASSERTION alias the same member, so they always
		/// hold the same URI.
		/// </summary>
		public const string NAMESPACE_ASSERTION = SAML.NamespaceURIs.Assertion;
		public const string NAMESPACE_URI_ASSERTION = SAML.NamespaceURIs.Assertion;
		public const string NAMESPACE_PROTOCOL = SAML.NamespaceURIs.Protocol;
		public const string NAMESPACE_METADATA = SAML.NamespaceURIs.Metadata;
		/// <summary>
		/// The XML digital signature namespace comes from SignedXml, not SAML, which is why
		/// System.Security.Cryptography.Xml is imported.
		/// </summary>
		public const string NAMESPACE_XMLDSIG = SignedXml.XmlDsigNamespaceUrl;

		/// <summary>
		/// PREFIX_ASSERTION and PREFIX_NAME_SAML both alias SAML.Prefixes.SAML.
		/// </summary>
		public const string PREFIX_ASSERTION = SAML.Prefixes.SAML;
		public const string PREFIX_NAME_SAML = SAML.Prefixes.SAML;
		public const string PROTOCOL_PREFIX = SAML.Prefixes.SAMLP;
		public const string PREFIX_METADATA = SAML.Prefixes.MD;

		public const string ELEMENT_NAME_ASSERTION = SAML.ElementNames.Assertion;
		public const string ELEMENT_NAME_ISSUER = SAML.ElementNames.Issuer;
		public const string ELEMENT_NAME_NAMEID = SAML.ElementNames.NameID;
		public const string ELEMENT_NAME_ONETIMEUSE = SAML.ElementNames.OneTimeUse;
		public const string ELEMENT_ARTIFACT_RESOLUTION_SERVICE = SAML.ElementNames.ArtifactResolutionService;
		public const string ELEMENT_ASSERTION_CONSUMER_SERVICE = SAML.ElementNames.AssertionConsumerService;
		public const string ELEMENT_MANAGE_NAMEID_SERVICE = SAML.ElementNames.ManageNameIDService;
		public const string ELEMENT_NAMEID_FORMAT = SAML.ElementNames.NameIDFormat;
		public const string ELEMENT_SINGLE_LOGOUT_SERVICE = SAML.ElementNames.SingleLogoutService;
		public const string ELEMENT_SPSSO_DESCRIPTOR = SAML.ElementNames.SPSSODescriptor;

		public const string ATTRIBUTE_NAME_ID = SAML.AttributeNames.ID;
		public const string ATTRIBUTE_NAME_VERSION = SAML.AttributeNames.Version;
		public const string ATTRIBUTE_NAME_ISSUE_INSTANT = SAML.AttributeNames.IssueInstant;
		public const string ATTRIBUTE_NAME_FORMAT = SAML.AttributeNames.Format;
		public const string ATTRIBUTE_NAME_NAME_QUALIFIER = SAML.AttributeNames.NameQualifier;
		public const string ATTRIBUTE_NAME_SP_NAME_QUALIFIER = SAML.AttributeNames.SPNameQualifier;
		public const string ATTRIBUTE_NAME_SP_PROVIDED_ID = SAML.AttributeNames.SPProvidedID;
		public const string ATTRIBUTE_AUTHN_REQUESTS_SIGNED = SAML.AttributeNames.AuthnRequestsSigned;
		public const string ATTRIBUTE_WANT_ASSERTIONS_SIGNED = SAML.AttributeNames.WantAssertionsSigned;

		/// <summary>
		/// These two URIs are written out rather than aliased; the unspecified name identifier
		/// format keeps its SAML 1.1 URI, which SAML 2.0 also uses.
		/// </summary>
		public const string NAMEID_FORMAT_UNSPECIFIED = "urn:oasis:names:tc:SAML:1.1:nameid-format:unspecified";
		public const string NAME_FORMAT_BASIC = "urn:oasis:names:tc:SAML:2.0:attrname-format:basic";

		/// <summary>
		/// These are the lower-case forms of xs:boolean; XML Schema also accepts 1 and 0, which a
		/// plain string comparison with these values would not match.
		/// </summary>
		public const string VALUE_BOOLEAN_TRUE = "true";
		public const string VALUE_BOOLEAN_FALSE = "false";
	}
}
