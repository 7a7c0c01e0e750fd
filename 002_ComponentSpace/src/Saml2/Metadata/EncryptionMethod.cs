using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The encryption method class represents an encryption method.
	/// </summary>
	public class EncryptionMethod : EncryptionMethodType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an encryption method.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public new static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("EncryptionMethod", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an encryption method.
		/// </summary>
		public EncryptionMethod()
		{
		}

		/// <summary>
		/// Construct an instance of an encryption method from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public EncryptionMethod(System.Xml.XmlElement xmlElement)
			: base(xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an encryption method.");
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "EncryptionMethod", Saml2Constants.METADATA_NS);
			base.ToXml(xmlElement);

			return xmlElement;
		}
	}
}
