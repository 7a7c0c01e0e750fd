/*
 * Copies the Algorithm attribute between an encryption-method XML element and a string property,
 * in both directions, on an element the caller supplies.
 */
using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata EncryptionMethodType element.
	/// </summary>
	public class EncryptionMethodType
	{
		#region Properties

		public string Algorithm { get; set; }

		#endregion

		public EncryptionMethodType()
		{
		}

		public EncryptionMethodType(XmlElement xmlElement)
		{
			Algorithm = xmlElement.GetStringAttribute("Algorithm");
		}

		public XmlElement ToXml(XmlElement xmlElement)
		{
			xmlElement.SetStringAttribute("Algorithm", Algorithm);

			// Returns the caller's element itself, not a copy.
			return xmlElement;
		}
	}
}
