namespace ComponentSpace.SAML2.Protocols
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The SAML protocol namespace, joined to the URI and prefix that <see cref="SAML"/> holds.
	/// </summary>
	internal static class XmlNames
	{
		public const string SAMLProtocolNamespaceUri = SAML.NamespaceURIs.Protocol;
		public const string SAMLProtocolNamespacePrefix = SAML.Prefixes.SAMLP;
	}
}
