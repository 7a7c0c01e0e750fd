using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML 2.0 Advice list item.
	/// </summary>
	public class AdviceListItem
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public AdviceListItem()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AdviceListItem(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new Exceptions.SamlSerializationException("The XML is not an Advice list item.");
			}

			if (AssertionIDRef.IsValid(xmlElement))
			{
				AssertionIDRef = new AssertionIDRef(xmlElement);
			}
			else if (AssertionUriRef.IsValid(xmlElement))
			{
				AssertionUriRef = new AssertionUriRef(xmlElement);
			}
			else if (SamlAssertion.IsValid(xmlElement))
			{
				SamlAssertion = new SamlAssertion(xmlElement);
			}
			else if (EncryptedAssertion.IsValid(xmlElement))
			{
				EncryptedAssertion = new EncryptedAssertion(xmlElement);
			}
			else
			{
				CustomAdvice = xmlElement;
			}
		}

		/// <summary>
		/// Check if the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return true;
		}

		/// <summary>
		/// Assertion ID reference.
		/// </summary>
		public AssertionIDRef? AssertionIDRef { get; set; }

		/// <summary>
		/// Assertion URI ref.
		/// </summary>
		public AssertionUriRef? AssertionUriRef { get; set; }

		/// <summary>
		/// SAML assertion.
		/// </summary>
		public SamlAssertion? SamlAssertion { get; set; }

		/// <summary>
		/// Encrypted assertion.
		/// </summary>
		public EncryptedAssertion? EncryptedAssertion { get; set; }

		/// <summary>
		/// Custom advice.
		/// </summary>
		public XmlElement? CustomAdvice { get; set; }

		/// <summary>
		/// Create an XML element to represent the Advice list item.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element belongs.</param>
		/// <returns>The XML element representing the advice list item.</returns>
		public XmlElement? ToXml(XmlDocument xmlDocument)
		{
			if (AssertionIDRef != null)
			{
				return AssertionIDRef.ToXml(xmlDocument);
			}
			else if (AssertionUriRef != null)
			{ 
				return AssertionUriRef.ToXml(xmlDocument);
			}
			else if (SamlAssertion != null)
			{
				return SamlAssertion.ToXml(xmlDocument);
			}
			else if (EncryptedAssertion != null)
			{
				return EncryptedAssertion.ToXml(xmlDocument);
			}
			else if (CustomAdvice != null)
			{
				return (XmlElement)xmlDocument.ImportNode(CustomAdvice, deep: true);
			}

			return null;
		}
	}
}
