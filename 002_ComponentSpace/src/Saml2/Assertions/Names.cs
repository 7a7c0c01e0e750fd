namespace ComponentSpace.SAML2.Assertions
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The namespaces of assertion XML, joined to the URIs that <see cref="SAML"/> holds.
	/// </summary>
	internal static class Namespaces
	{
		public const string ASSERTION = SAML.NamespaceURIs.Assertion;
		public const string XS = System.Xml.Schema.XmlSchema.Namespace;
		public const string XSI = System.Xml.Schema.XmlSchema.InstanceNamespace;
		public const string XSI_PREFIX = "xsi";
	}

	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The assertion element names and prefix, joined to those that <see cref="SAML"/> holds.
	/// </summary>
	internal static class Elements
	{
		public const string ASSERTION_PREFIX = SAML.Prefixes.SAML;
		public const string AttributeValue = SAML.ElementNames.AttributeValue;
		public const string AuthnContextDecl = SAML.ElementNames.AuthnContextDecl;
		public const string Conditions = SAML.ElementNames.Conditions;
	}

	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The assertion attribute names, joined to those that <see cref="SAML"/> holds.
	/// </summary>
	internal static class AttributeNames
	{
		public const string NotBefore = SAML.AttributeNames.NotBefore;
		public const string NotOnOrAfter = SAML.AttributeNames.NotOnOrAfter;
	}
}
