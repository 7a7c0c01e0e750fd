#region Using directives

using System;
using System.Xml;

using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.Exceptions;

using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

#endregion

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Represents a SAML abstract NameIDType.
  /// </summary>
  public class NameIDType
  {
    private string nameID;
    private string nameQualifier;
    private string spNameQualifier;
    private string format;
    private string spProvidedID;

    /// <summary>
    /// Constructor.
    /// </summary>
    public NameIDType()
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="nameID">The NameID.</param>
    public NameIDType(string nameID)
    {
      this.nameID = nameID;
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="nameID">The NameID.</param>
    /// <param name="nameQualifier">The name qualifier.</param>
    /// <param name="spNameQualifier">The service provider name qualifier.</param>
    /// <param name="format">The format.</param>
    /// <param name="spProvidedID">The service provider provided ID.</param>
    public NameIDType(string nameID, string nameQualifier, string spNameQualifier, string format, string spProvidedID)
    {
      this.nameID = nameID;
      this.nameQualifier = nameQualifier;
      this.spNameQualifier = spNameQualifier;
      this.format = format;
      this.spProvidedID = spProvidedID;
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="xmlElement">The XML element containing the name ID.</param>
    public NameIDType(XmlElement xmlElement)
    {
      nameID = xmlElement.InnerText.Trim();

      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_NAME_QUALIFIER))
      {
        nameQualifier = xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_NAME_QUALIFIER).Trim();
      }

      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_SP_NAME_QUALIFIER))
      {
        spNameQualifier = xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_SP_NAME_QUALIFIER).Trim();
      }

      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_FORMAT))
      {
        format = xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_FORMAT).Trim();
      }

      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_SP_PROVIDED_ID))
      {
        spProvidedID = xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_SP_PROVIDED_ID).Trim();
      }
    }

    /// <summary>
    /// Gets or sets the name identifier.
    /// </summary>
    public string NameIdentifier
    {
      get
      {
        return nameID;
      }

      set
      {
        nameID = value;
      }
    }

    /// <summary>
    /// Gets or sets the name qualifier.
    /// </summary>
    public string NameQualifier
    {
      get
      {
        return nameQualifier;
      }

      set
      {
        nameQualifier = value;
      }
    }

    /// <summary>
    /// Gets or sets the SP name qualifier.
    /// </summary>
    public string SPNameQualifier
    {
      get
      {
        return spNameQualifier;
      }

      set
      {
        spNameQualifier = value;
      }
    }

    /// <summary>
    /// Gets or sets the format.
    /// </summary>
    public string Format
    {
      get
      {
        return format;
      }

      set
      {
        format = value;
      }
    }

    /// <summary>
    /// Gets or sets the SP provided ID.
    /// </summary>
    public string SPProvidedID
    {
      get
      {
        return spProvidedID;
      }

      set
      {
        spProvidedID = value;
      }
    }

    /// <summary>
    /// To a NameID type XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public void ToXml(XmlElement xmlElement)
    {
      xmlElement.InnerText = nameID;

      if (!string.IsNullOrEmpty(nameQualifier))
      {
        xmlElement.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_NAME_QUALIFIER, nameQualifier);
      }

      if (!string.IsNullOrEmpty(spNameQualifier))
      {
        xmlElement.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_SP_NAME_QUALIFIER, spNameQualifier);
      }

      if (!string.IsNullOrEmpty(format))
      {
        xmlElement.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_FORMAT, format);
      }

      if (!string.IsNullOrEmpty(spProvidedID))
      {
        xmlElement.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_SP_PROVIDED_ID, spProvidedID);
      }
    }
  }
}
