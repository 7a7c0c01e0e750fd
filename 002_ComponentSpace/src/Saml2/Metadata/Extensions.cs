using System.Collections.Generic;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The entity metadata extensions element.
	/// </summary>
	public class Extensions
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the any XML elements.
		/// </summary>
		public IList<XmlElement> AnyElements { get; set; } = new List<XmlElement>();

		#endregion

		public Extensions()
		{
		}

		public Extensions(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not an extensions.");
			}

			foreach (XmlElement e in xmlElement.GetChildElements())
			{
				AnyElements.Add(e);
			}
		}

		/// <summary>
		/// Returns the <see cref="Extensions"/> as a XML element.
		/// </summary>
		/// <returns>The <see cref="Extensions"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "Extensions", "urn:oasis:names:tc:SAML:2.0:metadata");

			foreach (XmlElement anyXmlElement in AnyElements)
			{
				xmlElement.AddChild(xmlDocument.ImportNode(anyXmlElement, true));
			}

			return xmlElement;
		}
	}
}
