using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The company class represents a string naming a company.
	/// </summary>
	public class Company
	{
		/// <summary>
		/// The XML element is validated to ensure it is a company.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("Company", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// The company's name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Construct an instance of a company.
		/// </summary>
		public Company()
		{
		}

		/// <summary>
		/// Construct an instance of a company from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public Company(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not a company.");

			Name = xmlElement.GetValue();
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "Company", Saml2Constants.METADATA_NS);
			xmlElement.SetValue(Name);

			return xmlElement;
		}
	}
}
