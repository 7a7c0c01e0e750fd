namespace ComponentSpace.SAML2
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The SAML protocol identifiers, joined to the names and URIs that <see cref="SAML"/> holds.
	/// </summary>
	internal static class SAMLIdentifiers
	{
		/// <summary>
		/// The SAML protocol.
		/// </summary>
		public static class Protocol
		{
			public const string NAMESPACE = SAML.NamespaceURIs.Protocol;
		}

		/// <summary>
		/// The element prefixes.
		/// </summary>
		public static class ElementPrefix
		{
			public const string SAMLPROTOCOL = SAML.Prefixes.SAMLP;
		}

		/// <summary>
		/// The protocol element names.
		/// </summary>
		public static class ElementNames
		{
			public const string ATTRIBUTEQUERY = SAML.ElementNames.AttributeQuery;
			public const string AUTHNQUERY = SAML.ElementNames.AuthnQuery;
			public const string AUTHNREQUEST = SAML.ElementNames.AuthnRequest;
			public const string AUTHZDECISIONQUERY = SAML.ElementNames.AuthzDecisionQuery;
			public const string EXTENSIONS = SAML.ElementNames.Extensions;
			public const string GETCOMPLETE = SAML.ElementNames.GetComplete;
			public const string IDPENTRY = SAML.ElementNames.IDPEntry;
			public const string IDPLIST = SAML.ElementNames.IDPList;
		}

		/// <summary>
		/// The protocol attribute names.
		/// </summary>
		public static class AttributeNames
		{
			public const string ASSERTIONCONSUMERSERVICEINDEX = SAML.AttributeNames.AssertionConsumerServiceIndex;
			public const string ASSERTIONCONSUMERSERVICEURL = SAML.AttributeNames.AssertionConsumerServiceURL;
			public const string ATTRIBUTECONSUMINGSERVICEINDEX = SAML.AttributeNames.AttributeConsumingServiceIndex;
			public const string FORCEAUTHN = SAML.AttributeNames.ForceAuthn;
			public const string ISPASSIVE = SAML.AttributeNames.IsPassive;
			public const string NAME = SAML.AttributeNames.Name;
			public const string PROTOCOLBINDING = SAML.AttributeNames.ProtocolBinding;
			public const string PROVIDERID = SAML.AttributeNames.ProviderID;
			public const string PROVIDERNAME = SAML.AttributeNames.ProviderName;
			public const string RESOURCE = SAML.AttributeNames.Resource;
			public const string SESSIONINDEX = SAML.AttributeNames.SessionIndex;
		}

		/// <summary>
		/// The XML schema boolean values.
		/// </summary>
		public static class BooleanValues
		{
			public const string TRUE = "true";
			public const string FALSE = "false";
		}

		/// <summary>
		/// The SAML binding URIs.
		/// </summary>
		public static class Bindings
		{
			public const string HTTPRedirect = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-Redirect";
			public const string HTTPPost = "urn:oasis:names:tc:SAML:2.0:bindings:HTTP-POST";
		}

		/// <summary>
		/// The top-level status codes.
		/// </summary>
		public static class StatusCodes
		{
			public const string Success = "urn:oasis:names:tc:SAML:2.0:status:Success";
			public const string Responder = "urn:oasis:names:tc:SAML:2.0:status:Responder";
		}
	}
}
