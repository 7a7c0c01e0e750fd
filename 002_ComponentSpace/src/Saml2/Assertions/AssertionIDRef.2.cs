namespace ComponentSpace.SAML2.Assertions
{
	using System;
	using System.Xml;
	using ComponentSpace.SAML2.Exceptions;
	using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

	/// <summary>
	/// Defines a reference to a SAML assertion located by its ID.
	/// </summary>
	public class AssertionIDRef
	{
		private string reference;						// The reference

		/// <summary>
		/// Determines if the specified XML is a valid AssertionIDRef instance.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns><b>true</b> if the XML is valid; <i>false</i> otherwise.</returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("AssertionIDRef") && xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public AssertionIDRef()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="reference">The reference.</param>
		public AssertionIDRef(string reference)
		{
			this.reference = reference;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown if the XML does not represent a valid instance.</exception>
		public AssertionIDRef(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an AssertionIDRef.");
			}

			reference = xmlElement.InnerText.Trim();
		}

		/// <summary>
		/// Gets or sets the reference.
		/// </summary>
		public string Reference
		{
			get {return reference;}
			set {reference = value;}
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner document.</param>
		/// <returns>The XML element.</returns>
		public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
			XmlElement xmlElement = xmlDocument.CreateElement(SAMLConstants.PREFIX_ASSERTION, "AssertionIDRef", SAMLConstants.NAMESPACE_URI_ASSERTION);
			xmlElement.AppendChild(xmlDocument.CreateTextNode(reference));

			return xmlElement;
		}
	}
}
