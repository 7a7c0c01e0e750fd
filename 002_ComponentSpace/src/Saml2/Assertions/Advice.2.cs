namespace ComponentSpace.SAML2.Assertions
{
	using System;
	using System.Xml;
	using System.Collections;
	using ComponentSpace.SAML2.Exceptions;
	using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

	/// <summary>
	/// Defines SAML advice.
	/// </summary>
	/// <remarks>
	/// <para>
    /// The saml:Advice element contains additional information that the SAML authority involved in 
    /// making the statement wishes to provide. Whether the information in the saml:Advice element 
    /// may be disregarded without affecting the interpretation of the statement in which it appears 
    /// depends upon the schema type of that statement. For example, in the case of the AuthzDecisionStatementType 
    /// (see Section 2.7.2.5), the information in this element is purely optional and can safely be disregarded, 
    /// but in the case of AuthnStatementType subtypes (see Section 2.7.2.2), any information in the saml:Advice 
    /// element is essential to correctly interpreting a statement and cannot be disregarded.
    /// </para>
	/// <para>
	/// A number of well-formed SAML extensions are predefined within the saml:Advice element. Producers 
    /// of advice MAY choose to use these elements or custom child elements of the saml:Advice element 
    /// for additional extensions. Consumers of assertions should ignore any advice elements that they 
    /// do not understand. Because of this, critical extension data should not be placed within the saml:Advice 
    /// element. Such data should be carried as statements in a separate authority. 
	/// </para>
	/// </remarks>
	public class Advice
	{
		private IList advice = new ArrayList();			// The advice.
		
		/// <summary>
		/// Determines if the specified XML is a valid Advice instance.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <returns><b>true</b> if the XML is valid; <i>false</i> otherwise.</returns>
		public static bool IsValid(System.Xml.XmlElement xmlElement)
		{
			return xmlElement.LocalName.Equals("Advice") && xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public Advice()
		{
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="xmlElement">The XML element.</param>
		/// <exception cref="SAMLSerializationException">Thrown if the XML does not represent a valid instance.</exception>
		public Advice(System.Xml.XmlElement xmlElement)
		{
			if (!IsValid(xmlElement))
			{
				throw new SAMLSerializationException("The XML is not an Advice.");
			}

			foreach (XmlNode xmlNode in xmlElement.ChildNodes)
			{
				if (xmlNode is XmlElement)
				{
					XmlElement e = (XmlElement)xmlNode;

					if (AssertionIDRef.IsValid(e))
					{
						advice.Add(new AssertionIDRef(e));
					}
					else if (AssertionURIRef.IsValid(e))
					{
						advice.Add(new AssertionURIRef(e));
					}
					else if (SAMLAssertion.IsValid(e))
					{
						advice.Add(new SAMLAssertion(e));
					}
					else if (EncryptedAssertion.IsValid(e))
					{
						advice.Add(new EncryptedAssertion(e));
					}
					else
					{
						advice.Add(e);
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the advice. This is an IList containing child objects and/or XML elements.
		/// </summary>
		public IList AdviceList
		{
			get {return advice;}
			set {advice = value;}
		}

		/// <summary>
		/// Serializes to XML.
		/// </summary>
		/// <param name="xmlDocument">The owner document.</param>
		/// <returns>The XML element.</returns>
    public System.Xml.XmlElement ToXml(System.Xml.XmlDocument xmlDocument)
		{
      XmlElement xmlElement = xmlDocument.CreateElement(SAMLConstants.PREFIX_ASSERTION, "Advice", SAMLConstants.NAMESPACE_URI_ASSERTION);

      foreach (object item in advice)
			{
			  if (item is AssertionIDRef)
        {
          xmlElement.AppendChild(((AssertionIDRef)item).ToXml(xmlDocument));
        }
        else if (item is AssertionURIRef)
				{
          xmlElement.AppendChild(((AssertionURIRef)item).ToXml(xmlDocument));
        }
				else if (item is SAMLAssertion)
        {
          xmlElement.AppendChild(((SAMLAssertion)item).ToXml(xmlDocument));
        }
        else if (item is EncryptedAssertion)
				{
					xmlElement.AppendChild(((EncryptedAssertion)item).ToXml(xmlDocument));
				}
				else if (item is XmlElement)
				{
					xmlElement.AppendChild(xmlDocument.ImportNode((XmlElement)item, true));
				}
			}

			return xmlElement;
		}
	}
}
