using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.Saml2.Assertions
{
	/// <summary>
	/// SAML 2.0 Advice.
	/// </summary>
	public class Advice
	{
		/// <summary>
		/// The advice list.
		/// </summary>
		public IList<AdviceListItem> AdviceList { get; set; } = new List<AdviceListItem>();

		/// <summary>
		/// Constructor.
		/// </summary>
		public Advice()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Advice(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an Advice.");
			}

			foreach (XmlElement childXmlElement in xmlElement.GetChildElements())
			{
				AdviceList!.Add(new AdviceListItem(childXmlElement));
			}
		}

		/// <summary>
		/// Check if the XML element is valid.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>True if valid.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("Advice", "urn:oasis:names:tc:SAML:2.0:assertion");
		}

		/// <summary>
		/// Create an XML element to represent the Advice.
		/// </summary>
		/// <param name="xmlDocument">The XML document to which the element belongs.</param>
		/// <returns>The XML element representing the advice.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			var adviceXmlElement = xmlDocument.CreateElement("saml", "Advice", "urn:oasis:names:tc:SAML:2.0:assertion");

			foreach (var adviceListItem in AdviceList)
			{
				adviceXmlElement.AddChild(adviceListItem.ToXml(xmlDocument));
			}

			return adviceXmlElement;
		}
	}
}
