using System.Security.Cryptography.Xml;

namespace ComponentSpace.SAML2.XmlSecurity
{
	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The XML security namespaces.
	/// </summary>
	internal static class Constants
	{
		public const string XmlEncryptionNamespace = EncryptedXml.XmlEncNamespaceUrl;
	}

	//////////////////////////////////////////////////////////////////
	/// <summary>
	/// The XML encryption method URIs used by default.
	/// </summary>
	internal static class EncryptionMethod
	{
		public const string RsaOaepMgf1p = EncryptedXml.XmlEncRSAOAEPUrl;
		public const string Aes256Cbc = EncryptedXml.XmlEncAES256Url;
	}
}
