namespace ComponentSpace.Saml2.Assertions
{
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// Issuer class.
	/// </summary>
	public class Issuer : NameIDType
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an Issuer element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.ISSUER_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Gets the issuer.
		/// </summary>
		/// <param name="xmlElement">Start searching in this XML element.</param>
		/// <returns>The issuer or null if not found.</returns>
		public static Issuer GetIssuer(XmlElement xmlElement)
		{
			var issuerElement = xmlElement.GetChildElement(SamlConst.ISSUER_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			if (issuerElement == null)
				return null;

			return new Issuer(issuerElement);
		}

		/// <summary>
		/// Gets the issuer name.
		/// </summary>
		/// <param name="xmlElement">Start searching in this XML element.</param>
		/// <returns>The issuer name or null if not found.</returns>
		public static string GetIssuerName(XmlElement xmlElement)
		{
			var issuer = GetIssuer(xmlElement);

			if (issuer == null)
				return null;

			return issuer.Name;
		}

		/// <summary>
		/// Gets the any issuer. This is a useful way to get the issuer if it doesn't exist where it's expected.
		/// <para/>
		/// For example, in a response and it isn't present in the response but is present in the assertion.
		/// </summary>
		/// <param name="xmlElement">Start searching in this XML element.</param>
		/// <returns>The issuer or null if not found.</returns>
		public static Issuer GetAnyIssuer(XmlElement xmlElement)
		{
			var issuerElement = xmlElement.GetDescendantElement(SamlConst.ISSUER_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			if (issuerElement == null)
				return null;

			return new Issuer(issuerElement);
		}

		/// <summary>
		/// Gets the any issuer name. This is a useful way to get the issuer if it doesn't exist where it's expected.
		/// <para/>
		/// For example, in a response and it isn't present in the response but is present in the assertion.
		/// </summary>
		/// <param name="xmlElement">Start searching in this XML element.</param>
		/// <returns>The issuer name or null if not found.</returns>
		public static string GetAnyIssuerName(XmlElement xmlElement)
		{
			var issuer = GetAnyIssuer(xmlElement);

			if (issuer == null)
				return null;

			return issuer.Name;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Issuer()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public Issuer(XmlElement xmlElement):
			base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an Issuer.");
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement(
				SamlConst.ASSERTION_PREFIX, SamlConst.ISSUER_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			ToXml(xmlElement);

			return xmlElement;
		}
	}
}
