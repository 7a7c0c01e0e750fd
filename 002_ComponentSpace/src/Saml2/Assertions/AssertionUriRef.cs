using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML 2.0 AssertionURIRef.
	/// </summary>
	public class AssertionUriRef
	{
		/// <summary>
		/// Assertion URI.
		/// </summary>
		public string? Reference { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public AssertionUriRef()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AssertionUriRef(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an AssertionURIRef.");
			}

			Reference = xmlElement.GetValue();
		}

		/// <summary>
		/// Check if the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("AssertionURIRef", "urn:oasis:names:tc:SAML:2.0:assertion");
		}

		/// <summary>
		/// Create an XML element to represent the URI reference.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element belongs.</param>
		/// <returns>The XML element representing the assertion URI reference.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "AssertionURIRef", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.SetValue(Reference);

			return xmlElement;
		}
	}
}
