namespace ComponentSpace.SAML2.Assertions
{
	using System;
	using System.Xml;
	using System.Collections;
	using System.Collections.Generic;
	using ComponentSpace.SAML2.Exceptions;
	using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

	/// <summary>
	/// Defines an attribute statement.
	/// </summary>
	/// <remarks>
	/// <para>
	/// SAML defines a specialized construct for making statements about a subject in which the statement 
    /// is a specified attribute associated with the subject. The saml:AttributeStatement element describes 
    /// a statement by the SAML authority asserting that the subject is associated with the specified 
    /// attributes.
	/// </para>
	/// </remarks>
	public class AttributeStatement : IStatement
	{
		private IList attributes = new ArrayList();		// The attributes:
														//   - SAMLAttribute
														//   - EncryptedAttribute
		
		/// <summary>
		/// Determines if the specified XML is a valid AttributeStatement instance.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns><b>true</b> if the XML is valid; <i>false</i> otherwise.</returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AttributeStatement") && xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AttributeStatement()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown if the XML does not represent a valid instance.</exception>
		public AttributeStatement(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an AttributeStatement.");
			}

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement e = (XmlElement)xmlNode;

					if (SAMLAttribute.IsValid(e))
					{
						attributes.Add(new SAMLAttribute(e));
					}
					else if (EncryptedAttribute.IsValid(e))
					{
						attributes.Add(new EncryptedAttribute(e));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the attributes. This is an IList containing SAMLAttribute or EncryptedAttribute instances.
		/// </summary>
		public IList Attributes
		{
			get {return attributes;}
			set {attributes = value;}
		}

		/// <summary>
		/// Gets a list of unencrypted attributes (i.e. SAMLAttribute instances).
		/// </summary>
		/// <returns>The list.</returns>
		public IList<SAMLAttribute> GetUnencryptedAttributes()
		{
			IList<SAMLAttribute> list = new List<SAMLAttribute>();

			if (attributes != null)
			{
				foreach (object item in attributes)
				{
					if (item is SAMLAttribute)
					{
						list.Add((SAMLAttribute)item);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Gets a list of encrypted attributes (i.e. EncryptedAttribute instances).
		/// </summary>
		/// <returns>The list.</returns>
		public IList<EncryptedAttribute> GetEncryptedAttributes()
		{
			IList<EncryptedAttribute> list = new List<EncryptedAttribute>();

			if (attributes != null)
			{
				foreach (object item in attributes)
				{
					if (item is EncryptedAttribute)
					{
						list.Add((EncryptedAttribute)item);
					}
				}
			}

			return list;
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAMLConstants.PREFIX_ASSERTION, "AttributeStatement", SAMLConstants.NAMESPACE_URI_ASSERTION);

			foreach (object item in attributes)
			{
				if (item is SAMLAttribute)
				{
					xmlElement.AppendChild(((SAMLAttribute)item).ToXml(xmlDocument));
				}
				else if (item is EncryptedAttribute)
				{
					xmlElement.AppendChild(((EncryptedAttribute)item).ToXml(xmlDocument));
				}
			}

			return xmlElement;
		}
	}
}
