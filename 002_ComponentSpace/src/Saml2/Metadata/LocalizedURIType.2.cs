#region Using directives

using System.Xml;

#endregion

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Class encapsulating the SAML LocalizedURIType.
	/// </summary>
	public class LocalizedURIType
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public LocalizedURIType()
		{
		}

		/// <summary>
		/// Constructor accepting a URI and language.
		/// </summary>
		/// <param name="uri">URI value.</param>
		/// <param name="language">Language value.</param>
		public LocalizedURIType(string uri, string language)
		{
			this.uri = uri;
			this.language = language;
		}

		/// <summary>
		/// XML constructor.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public LocalizedURIType(XmlElement xmlElement)
		{
			uri = xmlElement.InnerText.Trim();

			if (xmlElement.HasAttribute("xml:lang"))
				language = xmlElement.GetAttribute("xml:lang").Trim();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the URI.
		/// </summary>
		public string URI
		{
			get {return uri;}
			set {uri = value;}
		}

		/// <summary>
		/// Get or set the language.
		/// </summary>
		public string Language
		{
			get {return language;}
			set {language = value;}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Convert to an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public void ToXml(XmlElement xmlElement)
		{
			if (!string.IsNullOrEmpty(language))
				xmlElement.SetAttribute("xml:lang", language);

			xmlElement.AppendChild(xmlElement.OwnerDocument.CreateTextNode(uri));
		}

		#endregion

		#region Private Fields
		
		string	uri;
		string	language;
		
		#endregion
	}
}
