using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
	/// <summary>
	/// The NameIDPolicy element specifies constraints on the name identifier to be used to represent the requested
	/// subject.
	/// </summary>
	public class NameIDPolicy
	{
		#region IsValid method

		/// <summary>
		/// Determines whether the given XML element is a valid name identifier policy.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns>
		/// True if the given XML element is a valid name identifier policy. Otherwise, false.
		/// </returns>
		public static bool IsValid(XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("NameIDPolicy") && xmlElement.NamespaceURI.Equals(XmlNames.SAMLProtocolNamespaceUri);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Create a name identifier policy.
		/// </summary>
		public NameIDPolicy()
		{
		}

		/// <summary>
		/// Create a name identifier policy using the given parameters.
		/// </summary>
		/// <param name="format">The identifier format.</param>
		/// <param name="spNameQualifier">The name qualifier.</param>
		/// <param name="allowCreate">Should the identity provider create a new name identifier.</param>
		public NameIDPolicy(string format, string spNameQualifier, bool allowCreate)
		{
			this.format = format;
			this.spNameQualifier = spNameQualifier;
			this.allowCreate = allowCreate;
		}

		/// <summary>
		/// Create a name identifier policy from an XML element.
		/// </summary>
		/// <param name="xmlElement">XML element.</param>
		public NameIDPolicy(XmlElement xmlElement)
		{
			if(!IsValid(xmlElement))
				throw new SAMLSerializationException("The XML is not a NameIDPolicy.");

			if(xmlElement.HasAttribute("Format"))
				this.format = xmlElement.GetAttribute("Format").Trim();

			if(xmlElement.HasAttribute("SPNameQualifier"))
				this.spNameQualifier = xmlElement.GetAttribute("SPNameQualifier").Trim();

			if(xmlElement.HasAttribute("AllowCreate"))
				this.allowCreate = SAML.ToBoolean(xmlElement.GetAttribute("AllowCreate").Trim());
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Get or set the format.
		/// </summary>
		public string Format
		{
			get{return format;}
			set{format = value;}
		}
		private string format;

		/// <summary>
		/// Get or set the name qualifier.
		/// </summary>
		public string SPNameQualifier
		{
			get{return spNameQualifier;}
			set{spNameQualifier = value;}
		}
		private string spNameQualifier;

		/// <summary>
		/// Get or set whether the identity provider should create a new name identifier.
		/// </summary>
		public bool AllowCreate
		{
			get{return allowCreate;}
			set{allowCreate = value;}
		}
		private bool allowCreate;

		#endregion

		#region Public methods

		/// <summary>
		/// Serialize the name identifier policy to XML.
		/// </summary>
		/// <param name="xmlDocument">The XML document.</param>
		/// <returns>The XML.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(XmlNames.SAMLProtocolNamespacePrefix, "NameIDPolicy", XmlNames.SAMLProtocolNamespaceUri);

			if(!string.IsNullOrEmpty(format))
				xmlElement.SetAttribute("Format", format);

			if(!string.IsNullOrEmpty(spNameQualifier))
				xmlElement.SetAttribute("SPNameQualifier", spNameQualifier);

			xmlElement.SetAttribute("AllowCreate", allowCreate? "true" : "false");
			return xmlElement;
		}

		#endregion
	}
}
