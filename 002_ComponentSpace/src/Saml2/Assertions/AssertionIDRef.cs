using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML 2.0 AssertionIDRef.
	/// </summary>
	public class AssertionIDRef
	{
		/// <summary>
		/// Assertion reference.
		/// </summary>
		public string? Reference { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public AssertionIDRef()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AssertionIDRef(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an AssertionIDRef.");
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
			return xmlElement.IsElement("AssertionIDRef", "urn:oasis:names:tc:SAML:2.0:assertion");
		}

		/// <summary>
		/// Create an XML element to represent the Assertion ID reference.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element belongs.</param>
		/// <returns>The XML element representing the assertion ID reference.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("saml", "AssertionIDRef", "urn:oasis:names:tc:SAML:2.0:assertion");

			xmlElement.SetValue(Reference);

			return xmlElement;
		}
	}
}
