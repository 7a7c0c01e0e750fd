namespace ComponentSpace.SAML2.Schema
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The SAML schema names of the encrypted elements, joined to those that <see cref="SAML"/> holds.
	/// </summary>
	internal static class SAMLSchemaConstants
	{
		public const string AssertionNamespace = SAML.NamespaceURIs.Assertion;
		public const string AssertionPrefix = SAML.Prefixes.SAML;
		public const string EncryptedAssertionElementName = SAML.ElementNames.EncryptedAssertion;
		public const string EncryptedAttributeElementName = SAML.ElementNames.EncryptedAttribute;
	}
}
