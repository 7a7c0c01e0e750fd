namespace ComponentSpace.Saml2.Assertions
{
	using System.Collections.Generic;
	using System.Xml;
	using ComponentSpace.Saml2.Exceptions;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// ProxyRestriction class.
	/// </summary>
	public class ProxyRestriction : ICondition
	{
		/// <summary>
		/// Returns a value indicating if the XML element is an ProxyRestriction element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement(SamlConst.PROXY_RESTRICTION_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);
		}

		/// <summary>
		/// Gets or sets the optional asserting entity count.
		/// </summary>
		public int? Count { get; set; }

		/// <summary>
		/// Gets or sets the audiences.
		/// </summary>
		public IList<Audience> Audiences { get; set; } = new List<Audience>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public ProxyRestriction()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public ProxyRestriction(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a ProxyRestriction.");

			Count = xmlElement.GetIntegerAttribute(SamlConst.COUNT_IDENTIFIER);

			foreach (var childElement in xmlElement.GetChildElements())
			{
				if (Audience.IsValid(childElement))
					Audiences.Add(new Audience(childElement));
			}
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlDocument">The containing document.</param>
		/// <returns>The XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement(
				SamlConst.ASSERTION_PREFIX, SamlConst.PROXY_RESTRICTION_LOCAL_NAME, SamlConst.ASSERTION_NAMESPACE_URI);

			xmlElement.SetIntegerAttribute(SamlConst.COUNT_IDENTIFIER, Count);

			foreach (var audience in Audiences)
				xmlElement.AddChild(audience.ToXml(xmlDocument));

			return xmlElement;
		}
	}
}
