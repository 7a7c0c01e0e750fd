/*
 * Pairs a URI with its language, taking the URI from the element's text content and the language
 * from its xml:lang attribute; ToXml writes both back onto a caller-supplied element.
 */
using System;
using System.Xml;
using ComponentSpace.Saml2.Exceptions;
using ComponentSpace.Saml2.Utility;

namespace ComponentSpace.Saml2.Metadata
{
	/// <summary>
	/// The SAML metadata LocalizedUriType.
	/// </summary>
	public class LocalizedUriType
	{
		public string Uri { get; set; }
		public string Language { get; set; }

		public LocalizedUriType()
		{
		}

		public LocalizedUriType(XmlElement xmlElement)
		{
			Uri = xmlElement.GetValue();
			Language = xmlElement.GetStringAttribute("xml:lang");
		}

		public void ToXml(XmlElement xmlElement)
		{
			xmlElement.SetStringAttribute("xml:lang", Language);
			xmlElement.SetValue(Uri);
		}
		}
}
