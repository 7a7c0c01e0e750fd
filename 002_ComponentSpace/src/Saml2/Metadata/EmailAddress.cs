using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The email address class represents an email address.
	/// </summary>
	public class EmailAddress
	{
		/// <summary>
		/// The XML element is validated to ensure it is an email address.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("EmailAddress", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The email address.
		/// </summary>
		public string Address { get; set; }

		/// <summary>
		/// Construct an instance of an email address.
		/// </summary>
		public EmailAddress()
		{
		}

		/// <summary>
		/// Construct an instance of an email address from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public EmailAddress(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an email address.");

			Address = xmlElement.GetValue();
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "EmailAddress", Saml2Constants.METADATA_NS);
			xmlElement.SetValue(Address);

			return xmlElement;
		}
	}
}
