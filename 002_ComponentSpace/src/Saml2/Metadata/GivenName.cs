using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The metadata GivenName element.
	/// </summary>
	public class GivenName
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("GivenName", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; }

		#endregion

		public GivenName()
		{
		}

		public GivenName(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a given name.");
			}

			Name = xmlElement.GetValue();
		}

		/// <summary>
		/// Returns the <see cref="GivenName"/> as a XML element.
		/// </summary>
		/// <returns>The <see cref="GivenName"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "GivenName", "urn:oasis:names:tc:SAML:2.0:metadata");

			xmlElement.SetValue(Name);

			return xmlElement;
		}
	}
}
