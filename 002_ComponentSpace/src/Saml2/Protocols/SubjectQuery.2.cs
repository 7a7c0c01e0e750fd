using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Assertions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Protocols
{
  /// <summary>
  /// Class for SAML subject queries.
  /// </summary>
  public class SubjectQuery : SubjectQueryAbstractType
  {
    /// <summary>
    /// Determines whether the XML is valid for a subject query.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>Indicates whether the XML is valid for a subject query.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("SubjectQuery") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public SubjectQuery()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="subject">The subject.</param>
    public SubjectQuery(Subject subject) :
      base(subject)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="xmlElement">The XML used to initialize the class.</param>
    public SubjectQuery(XmlElement xmlElement)
      : base(xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SAMLSerializationException("The XML is not a SubjectQuery.");
    }

    /// <summary>
    /// Convert to an XML element.
    /// </summary>
    /// <returns>The subject query XML element.</returns>
    public XmlElement ToXml()
    {
      XmlDocument xmlDocument = Xml.CreateDocument();
      XmlElement subjectQueryXmlElement = ToXml(xmlDocument);
      xmlDocument.AppendChild(subjectQueryXmlElement);
      return subjectQueryXmlElement;
    }

    /// <summary>
    /// Convert to an XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document into which to import the XML element.</param>
    /// <returns>The subject query XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("samlp", "SubjectQuery", "urn:oasis:names:tc:SAML:2.0:protocol");
      base.ToXml(xmlElement);
      return xmlElement;
    }

    /// <summary>
    /// Get the string representation.
    /// </summary>
    /// <returns>The string representation.</returns>
    public override string ToString()
    {
      return ToXml().OuterXml;
    }
  }
}
