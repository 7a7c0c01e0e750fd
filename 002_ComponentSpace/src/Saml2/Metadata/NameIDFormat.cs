using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata NameIDFormat element.
	/// </summary>
	public class NameIDFormat
	{
		#region Public Static Methods

		/// <summary>
		/// Is the <see cref="XmlElement"/> the expected element?.
		/// </summary>
		/// <param name="xmlElement">The <see cref="XmlElement"/>.</param>
		/// <returns>True if the element is the expected element; otherwise, false.</returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.IsElement("NameIDFormat", "urn:oasis:names:tc:SAML:2.0:metadata");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the format.
		/// </summary>
		public string Format { get; set; }

		#endregion

		public NameIDFormat()
		{
		}

		public NameIDFormat(XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SamlSerializationException("The XML is not a name ID format.");
			}

			Format = xmlElement.GetValue();
		}

		/// <summary>
		/// Returns the <see cref="NameIDFormat"/> as an XML element.
		/// </summary>
		/// <returns>The <see cref="NameIDFormat"/> as an XML element.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement("md", "NameIDFormat", "urn:oasis:names:tc:SAML:2.0:metadata");

			xmlElement.SetValue(Format);

			return xmlElement;
		}
	}
}
