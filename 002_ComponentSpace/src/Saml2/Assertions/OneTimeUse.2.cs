#region Using directives

using System;
using System.Xml;

using ComponentSpace.SAML2.Exceptions;

using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

#endregion

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Represents a SAML OneTimeUse condition.
  /// </summary>
  public class OneTimeUse : ICondition
  {
    /// <summary>
    /// Is this a OneTimeUse XML element?
    /// </summary>
    /// <param name="xmlElement">The element to examine.</param>
    /// <returns>true if one time use, else false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals(SAMLConstants.ELEMENT_NAME_ONETIMEUSE) &&
             xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public OneTimeUse()
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="xmlElement">The one time use XML element.</param>
    public OneTimeUse(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not a " + SAMLConstants.ELEMENT_NAME_ONETIMEUSE + ".");
      }
    }

    /// <summary>
    /// To a one time use XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document to which the XML element is appended.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      return xmlDocument.CreateElement(SAMLConstants.PREFIX_NAME_SAML,
                                       SAMLConstants.ELEMENT_NAME_ONETIMEUSE,
                                       SAMLConstants.NAMESPACE_URI_ASSERTION);
    }
  }
}
