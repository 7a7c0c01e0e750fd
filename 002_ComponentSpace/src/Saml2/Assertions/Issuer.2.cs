#region Using directives

using System;
using System.Xml;

using ComponentSpace.SAML2.Exceptions;

using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

#endregion

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Represents a SAML Issuer.
  /// </summary>
  public class Issuer : NameIDType
  {
    private const string childIssuerXPath = "*[local-name(.) = 'Issuer' and namespace-uri(.) = '" + SAMLConstants.NAMESPACE_URI_ASSERTION + "']";
    private const string descendantIssuerXPath = ".//*[local-name(.) = 'Issuer' and namespace-uri(.) = '" + SAMLConstants.NAMESPACE_URI_ASSERTION + "']";

    /// <summary>
    /// Is this an issuer XML element?
    /// </summary>
    /// <param name="xmlElement">The XML element to examine.</param>
    /// <returns>true if an issuer, else false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals(SAMLConstants.ELEMENT_NAME_ISSUER) &&
             xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
    }

    /// <summary>
    /// Gets the top-level issuer.
    /// </summary>
    /// <param name="xmlElement">The XML element containing the issuer.</param>
    /// <returns>The issuer or null if the issuer was not found.</returns>
    public static Issuer GetIssuer(XmlElement xmlElement)
    {
      Issuer issuer = null;

      XmlNode issuerElement = xmlElement.SelectSingleNode(childIssuerXPath);

      if (issuerElement != null)
      {
        issuer = new Issuer((XmlElement)issuerElement);
      }

      return issuer;
    }

    /// <summary>
    /// Gets the name of the top-level issuer.
    /// </summary>
    /// <param name="xmlElement">The XML element containing the issuer.</param>
    /// <returns>The issuer name or null if the issuer was not found.</returns>
    public static string GetIssuerName(XmlElement xmlElement)
    {
      string issuerName = null;

      Issuer issuer = GetIssuer(xmlElement);

      if (issuer != null)
      {
        issuerName = issuer.NameIdentifier;
      }

      return issuerName;
    }

    /// <summary>
    /// Gets the first issuer encountered in the XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element containing the issuer.</param>
    /// <returns>The issuer or null if the issuer was not found.</returns>
    public static Issuer GetAnyIssuer(XmlElement xmlElement)
    {
      Issuer issuer = null;

      XmlNode issuerElement = xmlElement.SelectSingleNode(descendantIssuerXPath);

      if (issuerElement != null)
      {
        issuer = new Issuer((XmlElement)issuerElement);
      }

      return issuer;
    }

    /// <summary>
    /// Gets the first issuer name encountered in the XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element containing the issuer.</param>
    /// <returns>The issuer name or null if the issuer was not found.</returns>
    public static string GetAnyIssuerName(XmlElement xmlElement)
    {
      string issuerName = null;

      Issuer issuer = GetAnyIssuer(xmlElement);

      if (issuer != null)
      {
        issuerName = issuer.NameIdentifier;
      }

      return issuerName;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public Issuer()
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="nameID">The NameID.</param>
    public Issuer(string nameID) : base(nameID, null, null, null, null)
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="nameID">The NameID.</param>
    /// <param name="nameQualifier">The name qualifier.</param>
    /// <param name="spNameQualifier">The service provider name qualifier.</param>
    /// <param name="format">The format.</param>
    /// <param name="spProvidedID">The service provider provided ID.</param>
    public Issuer(string nameID, string nameQualifier, string spNameQualifier, string format, string spProvidedID)
      : base(nameID, nameQualifier, spNameQualifier, format, spProvidedID)
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public Issuer(XmlElement xmlElement) : base(xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an Issuer.");
      }
    }

    /// <summary>
    /// To an issuer XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document to which the XML element is appended.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement issuer = xmlDocument.CreateElement(SAMLConstants.PREFIX_NAME_SAML,
                                                    SAMLConstants.ELEMENT_NAME_ISSUER,
                                                    SAMLConstants.NAMESPACE_URI_ASSERTION);

      ToXml(issuer);

      return issuer;
    }
  }
}
