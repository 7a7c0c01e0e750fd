using System;
using System.Xml;
using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Implements SAML 2.0 AuthnStatement, which describes a statement by the SAML authority asserting that the assertion subject was authenticated by a particular means at a particular time.
  /// </summary>
  public class AuthnStatement : IStatement
  {
    private DateTime authnInstant = DateTime.MinValue;
    private string sessionIndex;
    private DateTime sessionNotOnOrAfter = DateTime.MaxValue;
    private SubjectLocality subjectLocality;
    private AuthnContext authnContext;

    /// <summary>
    /// Checks if the XML element is valid.
    /// </summary>
    /// <param name="xmlElement">The XML element.</param>
    /// <returns>True if the XML element is valid.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals("AuthnStatement") && xmlElement.NamespaceURI.Equals("urn:oasis:names:tc:SAML:2.0:assertion");
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnStatement, which describes a statement by the SAML authority asserting that the assertion subject was authenticated by a particular means at a particular time.
    /// </summary>
    public AuthnStatement()
    {
      authnInstant = DateTime.UtcNow;
    }

    /// <summary>
    /// Implements SAML 2.0 AuthnStatement, which describes a statement by the SAML authority asserting that the assertion subject was authenticated by a particular means at a particular time.
    /// </summary>
    /// <param name="xmlElement">The AuthnStatement element.</param>
    public AuthnStatement(XmlElement xmlElement)
    {
      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not an AuthnStatement.");
      }

      if (xmlElement.HasAttribute("AuthnInstant"))
      {
        authnInstant = ComponentSpace.SAML2.SAML.ToDateTime(xmlElement.GetAttribute("AuthnInstant").Trim());
      }

      if (xmlElement.HasAttribute("SessionIndex"))
      {
        sessionIndex = xmlElement.GetAttribute("SessionIndex").Trim();
      }

      if (xmlElement.HasAttribute("SessionNotOnOrAfter"))
      {
        sessionNotOnOrAfter = ComponentSpace.SAML2.SAML.ToDateTime(xmlElement.GetAttribute("SessionNotOnOrAfter").Trim());
      }

      foreach (XmlNode xmlNode in xmlElement.ChildNodes)
      {
        if (xmlNode is XmlElement)
        {
          XmlElement childXmlElement = (XmlElement)xmlNode;

          if (SubjectLocality.IsValid(childXmlElement))
          {
            subjectLocality = new SubjectLocality(childXmlElement);
          }
          else if (AuthnContext.IsValid(childXmlElement))
          {
            authnContext = new AuthnContext(childXmlElement);
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the authentication time.
    /// </summary>
    public DateTime AuthnInstant
    {
      get { return authnInstant; }
      set { authnInstant = value; }
    }

    /// <summary>
    /// Gets or sets the session identifier.
    /// </summary>
    public string SessionIndex
    {
      get { return sessionIndex; }
      set { sessionIndex = value; }
    }

    /// <summary>
    /// Gets or sets the session expiry time.
    /// </summary>
    public DateTime SessionNotOnOrAfter
    {
      get { return sessionNotOnOrAfter; }
      set { sessionNotOnOrAfter = value; }
    }

    /// <summary>
    /// Gets or sets the subject locality of authentication.
    /// </summary>
    public SubjectLocality SubjectLocality
    {
      get { return subjectLocality; }
      set { subjectLocality = value; }
    }

    /// <summary>
    /// Gets or sets the authentication context.
    /// </summary>
    public AuthnContext AuthnContext
    {
      get { return authnContext; }
      set { authnContext = value; }
    }

    /// <summary>
    /// Return the XML representation of the AuthnStatement.
    /// </summary>
    /// <param name="xmlDocument">The document that will contain the XML element.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement xmlElement = xmlDocument.CreateElement("saml", "AuthnStatement", "urn:oasis:names:tc:SAML:2.0:assertion");

      if (authnInstant != DateTime.MinValue)
      {
        xmlElement.SetAttribute("AuthnInstant", ComponentSpace.SAML2.SAML.ToDateTimeString(authnInstant));
      }

      if (!String.IsNullOrEmpty(sessionIndex))
      {
        xmlElement.SetAttribute("SessionIndex", sessionIndex);
      }

      if (sessionNotOnOrAfter != DateTime.MaxValue)
      {
        xmlElement.SetAttribute("SessionNotOnOrAfter", ComponentSpace.SAML2.SAML.ToDateTimeString(sessionNotOnOrAfter));
      }

      xmlElement.SetAttribute("AuthnInstant", ComponentSpace.SAML2.SAML.ToDateTimeString(authnInstant));

      if (subjectLocality != null)
      {
        xmlElement.AppendChild(subjectLocality.ToXml(xmlDocument));
      }

      if (authnContext != null)
      {
        xmlElement.AppendChild(authnContext.ToXml(xmlDocument));
      }

      return xmlElement;
    }
  }
}
