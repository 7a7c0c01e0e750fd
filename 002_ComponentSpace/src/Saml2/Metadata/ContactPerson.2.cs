using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Defines a SAML 2.0 metadata contact person.
	/// </summary>
	public class ContactPerson : ContactType
	{
		/// <summary>
		/// Gets a value indicating whether the specified element is a contact person.
		/// </summary>
		/// <param name="xmlElement">
		/// The element to test.
		/// </param>
		/// <returns>
		/// A Boolean indicating whether the specified element is a contact person.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName == "ContactPerson" &&
				xmlElement.NamespaceURI == "urn:oasis:names:tc:SAML:2.0:metadata";
		}

		/// <summary>
		/// Initializes a new instance of the ContactPerson class.
		/// </summary>
		public ContactPerson() : base()
		{
		}

		/// <summary>
		/// Initializes a new instance of the ContactPerson class.
		/// </summary>
		/// <param name="xmlElement">
		/// The XmlElement containing a contact person.
		/// </param>
		public ContactPerson(XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a contact person.");
		}

		/// <summary>
		/// Create an XmlElement representing the contact person.
		/// </summary>
		/// <returns>
		/// The newly created XmlElement.
		/// </returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "ContactPerson",
				"urn:oasis:names:tc:SAML:2.0:metadata");

			ToXml(xmlElement);

			return xmlElement;
		}
	}
}
