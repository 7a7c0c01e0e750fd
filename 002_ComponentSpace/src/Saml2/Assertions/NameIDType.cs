namespace ComponentSpace.Saml2.Assertions
{
	using System.Xml;
	using ComponentSpace.Saml2.Utility;

	/// <summary>
	/// NameIDType class.
	/// </summary>
	public abstract class NameIDType
	{
		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the optional name qualifier.
		/// </summary>
		public string NameQualifier { get; set; }

		/// <summary>
		/// Gets or sets the optional service provider name qualifier.
		/// </summary>
		public string SPNameQualifier { get; set; }

		/// <summary>
		/// Gets or sets the optional format.
		/// </summary>
		public string Format { get; set; }

		/// <summary>
		/// Gets or sets the optional service provider provided ID.
		/// </summary>
		public string SpProvidedID { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public NameIDType()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The element from which to load.</param>
		public NameIDType(XmlElement xmlElement)
		{
			Name = xmlElement.GetValue();
			NameQualifier = xmlElement.GetStringAttribute(SamlConst.NAME_QUALIFIER_IDENTIFIER);
			SPNameQualifier = xmlElement.GetStringAttribute(SamlConst.SP_NAME_QUALIFIER_IDENTIFIER);
			Format = xmlElement.GetStringAttribute(SamlConst.FORMAT_IDENTIFIER);
			SpProvidedID = xmlElement.GetStringAttribute(SamlConst.SP_PROVIDED_ID_IDENTIFIER);
		}

		/// <summary>
		/// Convert to XML.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		public void ToXml(XmlElement xmlElement)
		{
			xmlElement.SetValue(Name);
			xmlElement.SetStringAttribute(SamlConst.NAME_QUALIFIER_IDENTIFIER, NameQualifier);
			xmlElement.SetStringAttribute(SamlConst.SP_NAME_QUALIFIER_IDENTIFIER, SPNameQualifier);
			xmlElement.SetStringAttribute(SamlConst.FORMAT_IDENTIFIER, Format);
			xmlElement.SetStringAttribute(SamlConst.SP_PROVIDED_ID_IDENTIFIER, SpProvidedID);
		}
	}
}
