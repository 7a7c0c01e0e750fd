using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;

namespace ComponentSpace.SAML2.Protocols
{
  /// <summary>
  /// Class for SAML terminate requests.
  /// </summary>
  public class Terminate
  {
    /// <summary>
    /// Determines whether the XML is valid for a terminate request.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>Indicates whether the XML is valid for a terminate request.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("Terminate") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:protocol");
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public Terminate()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="xmlElement">The XML used to initialize the class.</param>
    public Terminate(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
        throw new SAMLSerializationException("The XML is not a Terminate.");
    }

    /// <summary>
    /// Convert to an XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document into which to import the XML element.</param>
    /// <returns>The terminate XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      return xmlDocument.CreateElement("samlp", "Terminate", "urn:oasis:names:tc:SAML:2.0:protocol");
    }
  }
}
