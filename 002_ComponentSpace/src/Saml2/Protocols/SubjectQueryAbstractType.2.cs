using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Assertions;

namespace ComponentSpace.SAML2.Protocols
{
  /// <summary>
  /// Class for SAML subject query abstract types.
  /// </summary>
  public abstract class SubjectQueryAbstractType : RequestAbstractType
  {
    private Subject subject;

    /// <summary>
    /// Constructor.
    /// </summary>
    public SubjectQueryAbstractType()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="subject">The subject.</param>
    public SubjectQueryAbstractType(Subject subject)
    {
      this.subject = subject;
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="xmlElement">The XML used to initialize the class.</param>
    public SubjectQueryAbstractType(XmlElement xmlElement) :
      base(xmlElement)
    {
      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          XmlElement xmlChildElement = (XmlElement)xmlNode;
          if (Subject.IsValid(xmlChildElement))
            this.subject = new Subject(xmlChildElement);
        }
      }
    }

    /// <summary>
    /// Gets or sets the subject.
    /// </summary>
    public Subject Subject
    {
      get { return subject; }
      set { subject = value; }
    }

    /// <summary>
    /// Convert to an XML element.
    /// </summary>
    /// <param name="xmlElement">The subject query XML element to be initialized.</param>
    public override void ToXml(XmlElement xmlElement)
    {
      // Add the base attributes.
      base.ToXml(xmlElement);

      // Add the child elements.
      if (subject != null)
        xmlElement.AppendChild(subject.ToXml(xmlElement.OwnerDocument));
    }
  }
}
