using ComponentSpace.SAML2.Exceptions;
using System.Xml;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 BaseIDAbstractType, which is a extension point that can be used for later restriction by explicitly identifying subjects.
  /// </summary>
  public abstract class BaseIDAbstractType
  {
    private string nameQualifier;
    private string spNameQualifier;

    /// <summary>
    /// Implements SAML 2.0 BaseIDAbstractType, which is an extension point that can be used for later restriction by explicitly identifying subjects.
    /// </summary>
    public BaseIDAbstractType()
    {
    }

    /// <summary>
    /// Implements SAML 2.0 BaseIDAbstractType, which is an extension point that can be used for later restriction by explicitly identifying subjects.
    /// </summary>
    /// <param name="nameQualifier">The Security or administrative domain of an identity provider.</param>
    /// <param name="spNameQualifier">The Security or administrative domain of an SP.</param>
    public BaseIDAbstractType(string nameQualifier, string spNameQualifier)
    {
      this.nameQualifier = nameQualifier;
      this.spNameQualifier = spNameQualifier;
    }

    /// <summary>
    /// Implements SAML 2.0 BaseIDAbstractType, which is an extension point that can be used for later restriction by explicitly identifying subjects.
    /// </summary>
    /// <param name="xmlElement">The BaseIDAbstractType element.</param>
    public BaseIDAbstractType(XmlElement xmlElement)
    {
      if (xmlElement.HasAttribute("NameQualifier"))
      {
        nameQualifier = xmlElement.GetAttribute("NameQualifier").Trim();
      }

      if (xmlElement.HasAttribute("SPNameQualifier"))
      {
        spNameQualifier = xmlElement.GetAttribute("SPNameQualifier").Trim();
      }
    }

    /// <summary>
    /// Gets or sets the security or administrative domain of an identity provider.
    /// </summary>
    public string NameQualifier
    {
      get { return nameQualifier; }
      set { nameQualifier = value; }
    }

    /// <summary>
    /// Gets or sets the security or administrative domain of a SP.
    /// </summary>
    public string SPNameQualifier
    {
      get { return spNameQualifier; }
      set { spNameQualifier = value; }
    }

    /// <summary>
    /// Populates the XML element according to the BaseIDAbstractType object.
    /// </summary>
    /// <param name="xmlElement">The XML element to be populated.</param>
    public void ToXml(XmlElement xmlElement)
    {
      if (!string.IsNullOrEmpty(nameQualifier))
      {
        xmlElement.SetAttribute("NameQualifier", nameQualifier);
      }

      if (!string.IsNullOrEmpty(spNameQualifier))
      {
        xmlElement.SetAttribute("SPNameQualifier", spNameQualifier);
      }
    }
  }
}
