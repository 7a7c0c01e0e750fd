#region Using directives

using System;
using System.Xml;

using ComponentSpace.SAML2.Exceptions;

using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

#endregion

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Represents a SAML NameID.
  /// </summary>
  public class NameID : NameIDType
  {
    /// <summary>
    /// Is this a NameID XML element?
    /// </summary>
    /// <param name="xmlElement">The XML element to examine.</param>
    /// <returns>true if a NameID, else false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals(SAMLConstants.ELEMENT_NAME_NAMEID) &&
             xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public NameID()
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="nameID">The NameID.</param>
    public NameID(string nameID) : base(nameID)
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
    public NameID(string nameID, string nameQualifier, string spNameQualifier, string format, string spProvidedID)
      : base(nameID, nameQualifier, spNameQualifier, format, spProvidedID)
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public NameID(XmlElement xmlElement) : base(xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not a NameID.");
      }
    }

    /// <summary>
    /// To a NameID XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document to which the XML element is appended.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement nameID = xmlDocument.CreateElement(SAMLConstants.PREFIX_NAME_SAML,
                                                    SAMLConstants.ELEMENT_NAME_NAMEID,
                                                    SAMLConstants.NAMESPACE_URI_ASSERTION);

      ToXml(nameID);

      return nameID;
    }
  }
}
