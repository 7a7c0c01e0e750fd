using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The contact person class represents a contact person.
	/// </summary>
	public class ContactPerson : ContactType
	{
		/// <summary>
		/// The XML element is validated to ensure it is a contact person.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("ContactPerson", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of a contact person.
		/// </summary>
		public ContactPerson()
		{
		}

		/// <summary>
		/// Construct an instance of contact person from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public ContactPerson(System.Xml.XmlElement xmlElement) : base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a contact person.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "ContactPerson", Saml2Constants.METADATA_NS);

			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
