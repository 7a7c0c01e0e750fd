using ComponentSpace.SAML2.Exceptions;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 BaseID, which is a concrete extension of the abstract BaseIDAbstractType suitable for later restriction.
  /// </summary>
  public class BaseID : BaseIDAbstractType
  {
    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("BaseID") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 BaseID, which is a concrete extension of the abstract BaseIDAbstractType suitable for later restriction.
    /// </summary>
    public BaseID()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 BaseID, which is a concrete extension of the abstract BaseIDAbstractType suitable for later restriction.
    /// </summary>
    /// <param name="nameQualifier">The Security or administrative domain of an identity provider.</param>
    /// <param name="spNameQualifier">The Security or administrative domain of an SP.</param>
    public BaseID(string nameQualifier, string spNameQualifier) : base(nameQualifier, spNameQualifier)
    {
    }

    /// <summary>
    /// Implements SAML 2.0 BaseID, which is a concrete extension of the abstract BaseIDAbstractType suitable for later restriction.
    /// </summary>
    /// <param name="xmlElement">The BaseID element.</param>
    public BaseID(XmlElement xmlElement) : base(xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not a BaseID.");
      }
    }

    /// <summary>
    /// Returns the XML representation of the BaseID.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "BaseID", "urn:oasis:names:tc:SAML:2.0:assertion");

      base.ToXml(xmlElement);

      return xmlElement;
    }
  }
}
