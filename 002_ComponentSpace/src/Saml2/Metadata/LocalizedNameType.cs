/*
 * Pairs a name with its language: the name is the element's text content and the language is its
 * xml:lang attribute, read from or written onto a caller-supplied element.
 */
using System.Xml;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata LocalizedNameType.
	/// </summary>
	public class LocalizedNameType
	{
		#region Properties

		public string Name { get; set; }
		public string Language { get; set; }

		#endregion

		public LocalizedNameType()
		{
		}

		public LocalizedNameType(XmlElement xmlElement)
		{
			Name = xmlElement.GetValue();
			Language = xmlElement.GetStringAttribute("xml:lang");
		}

		public void ToXml(XmlElement xmlElement)
		{
			xmlElement.SetStringAttribute("xml:lang", Language);
			xmlElement.SetValue(Name);
		}
		}
}
