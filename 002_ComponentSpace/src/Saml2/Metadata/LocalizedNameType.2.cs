#region Using directives

using System.Xml;

#endregion

namespace ComponentSpace.SAML2.Metadata
{
	/// <summary>
	/// Class encapsulating the SAML LocalizedNameType.
	/// </summary>
	public class LocalizedNameType
	{
		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public LocalizedNameType()
		{
		}

		/// <summary>
		/// Constructor accepting a name and a language.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="language">The language.</param>
		public LocalizedNameType(string name, string language)
		{
			this.name = name;
			this.language = language;
		}

		/// <summary>
		/// XML constructor.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public LocalizedNameType(XmlElement xmlElement)
		{
			name = xmlElement.InnerText.Trim();

			if (xmlElement.HasAttribute("xml:lang"))
				language = xmlElement.GetAttribute("xml:lang").Trim();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the name.
		/// </summary>
		public string Name
		{
			get {return name;}
			set {name = value;}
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

			xmlElement.AppendChild(xmlElement.OwnerDocument.CreateTextNode(name));
		}

		#endregion

		#region Private Fields
		
		string	name;
		string	language;
		
		#endregion
	}
}
