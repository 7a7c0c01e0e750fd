using System.Xml;
using System.Xml.Serialization;

namespace ComponentSpace.SAML.Assertions
{
  /// <summary>
  /// The abstract base class for statements that concern a subject.
  /// </summary>
  public abstract class SubjectStatement : IStatement
  {
    // Element fields.
    private Subject subject;

    /// <summary>
    /// Gets or sets the subject of the statement.
    /// </summary>
    public Subject Subject
    {
      get { return subject; }
      set { subject = value; }
    }

    /// <summary>
    /// Constructs an instance of an XACML subject statement with defaults.
    /// </summary>
    public SubjectStatement()
    {
    }

    /// <summary>
    /// Constructs an instance of an XACML subject statement.
    /// </summary>
    /// <param name="subject">The subject of the statement.</param>
    public SubjectStatement(Subject subject)
    {
      this.subject = subject;
    }
    
    /// <summary>
    /// Constructs an instance of an XACML subject statement from its XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    public SubjectStatement(
      XmlElement xmlElement)
    {
      // Read the Subject element.
      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if(xmlNode is XmlElement)
        {
          XmlElement childXmlElement = (XmlElement)xmlNode;
          
          if (Subject.IsValid(childXmlElement))
          {
            subject = new Subject(childXmlElement);
          }
        }
      }
    }

    /// <summary>
    /// Return the XML element representation of the subject statement.
    /// </summary>
    /// <param name="xmlDocument">The parent XML document.</param>
    /// <returns>The XML element representation.</returns>
    public virtual XmlElement ToXml(
      XmlDocument xmlDocument)
    {
      XmlElement xmlElement = null;

      if (subject != null)
      {
        xmlElement = subject.ToXml(xmlDocument);
      }

      return xmlElement;
    }
  }
}
