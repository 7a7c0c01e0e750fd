using System;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The affiliate member class represents a URI for an affiliate member of an affiliation group.
	/// </summary>
	public class AffiliateMember : EntityIDType
	{
		/// <summary>
		/// The XML element is validated to ensure it is an affiliate member.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns></returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.IsElement("AffiliateMember", Saml2Constants.METADATA_NS);
		}

		/// <summary>
		/// Construct an instance of an affiliate member.
		/// </summary>
		public AffiliateMember()
		{
		}

		/// <summary>
		/// Construct an instance of an affiliate member from an XML element.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public AffiliateMember(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
				throw new SamlSerializationException("The XML is not an affiliate member.");

			Uri = xmlElement.GetValue();
		}

		/// <summary>
		/// Get the XML representation.
		/// </summary>
		/// <returns>The XML.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			var xmlElement = xmlDocument.CreateElement("md", "AffiliateMember", Saml2Constants.METADATA_NS);
			xmlElement.SetValue(Uri);

			return xmlElement;
		}
	}
}
