using System.Collections.Generic;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AudienceRestriction, which specifies that the assertion is addressed to one or more specific audiences,
  /// identified by ComponentSpace.SAML2.Assertions.Audience.
  /// </summary>
  public class AudienceRestriction : ICondition
  {
    private IList<Audience> audiences = new List<Audience>();

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AudienceRestriction") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AudienceRestriction, which specifies that the assertion is addressed to one or more specific audiences,
    /// identified by ComponentSpace.SAML2.Assertions.Audience.
    /// </summary>
    public AudienceRestriction()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 AudienceRestriction, which specifies that the assertion is addressed to one or more specific audiences,
    /// identified by ComponentSpace.SAML2.Assertions.Audience.
    /// </summary>
    /// <param name="xmlElement">An AudienceRestriction element.</param>
    public AudienceRestriction(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AudienceRestriction.");
      }

      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          XmlElement childXmlElement = (XmlElement)xmlNode;

          if (Audience.IsValid(childXmlElement))
          {
            audiences.Add(new Audience(childXmlElement));
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the list of audiences.
    /// </summary>
    public IList<Audience> Audiences
    {
      get { return audiences; }
      set { audiences = value; }
    }

    /// <summary>
    /// Return the XML representation of the AudienceRestriction.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AudienceRestriction", "urn:oasis:names:tc:SAML:2.0:assertion");

      foreach (Audience audience in audiences)
      {
        xmlElement.AppendChild(audience.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
