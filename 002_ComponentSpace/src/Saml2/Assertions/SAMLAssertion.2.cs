#region Using directives

using System;
using System.Xml;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

using ComponentSpace.SAML2.Exceptions;
using ComponentSpace.SAML2.Utility;
using ComponentSpace.SAML2.XmlSecurity.Signature;

using SAMLConstants = ComponentSpace.SAML2.Protocols.SAMLConstants;

#endregion

namespace ComponentSpace.SAML2.Assertions
{
  /// <summary>
  /// Represents a SAML assertion.
  /// </summary>
  [Serializable]
  public class SAMLAssertion : ISerializable
  {
    private const string samlAssertionXPath = "*[local-name(.) = 'Assertion' and namespace-uri(.) = '" + SAMLConstants.NAMESPACE_URI_ASSERTION + "']";

    private string          version;
    private string          id;
    private DateTime        issueInstant = DateTime.MinValue;
    private Issuer          issuer;
    private XmlElement      signature;
    private Subject         subject;
    private Conditions      conditions;
    private Advice          advice;
    private IList<IStatement> statements = new List<IStatement>();

    /// <summary>
    /// Is this an assertion XML element?
    /// </summary>
    /// <param name="xmlElement">The element to examine.</param>
    /// <returns>true if an assertion, else false.</returns>
    public static bool IsValid(XmlElement xmlElement)
    {
      return xmlElement.LocalName.Equals(SAMLConstants.ELEMENT_NAME_ASSERTION) &&
             xmlElement.NamespaceURI.Equals(SAMLConstants.NAMESPACE_URI_ASSERTION);
    }

    /// <summary>
    /// Find all the SAML assertions contained in a XML element.
    /// </summary>
    /// <param name="xmlElement">The XML element containing zero or more SAML assertions.</param>
    /// <returns>The list of assertions in XML form.</returns>
    public static IList<XmlElement> Find(XmlElement xmlElement)
    {
      IList<XmlElement> assertions = new List<XmlElement>();

      XmlNodeList assertionNodes = xmlElement.SelectNodes(samlAssertionXPath);

      foreach (XmlElement assertion in assertionNodes)
      {
        assertions.Add(assertion);
      }

      return assertions;
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    protected SAMLAssertion(SerializationInfo info, StreamingContext context)
      : this(info.GetString(SAMLConstants.ELEMENT_NAME_ASSERTION))
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public SAMLAssertion()
    {
      License.Check();

      version = SAMLConstants.VERSION_2;
      id = SAML.CreateID();
      issueInstant = DateTime.UtcNow;
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="xmlString">The string containing the XML element.</param>
    public SAMLAssertion(string xmlString) : this(SAML.ToXmlElement(xmlString))
    {
    }

    /// <summary>
    /// Initialising constructor.
    /// </summary>
    /// <param name="xmlElement">The assertion XML element.</param>
    public SAMLAssertion(XmlElement xmlElement)
    {
      License.Check();

      if (!IsValid(xmlElement))
      {
        throw new SAMLSerializationException("The XML is not a SAML v2.0 assertion.");
      }

      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_VERSION))
      {
        version = xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_VERSION).Trim();
      }

      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_ID))
      {
        id = xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_ID).Trim();
      }
      
      if (xmlElement.HasAttribute(SAMLConstants.ATTRIBUTE_NAME_ISSUE_INSTANT))
      {
        issueInstant = SAML.ToDateTime(xmlElement.GetAttribute(SAMLConstants.ATTRIBUTE_NAME_ISSUE_INSTANT).Trim());
      }

      // Examine the child elements.
      foreach (XmlNode childNode in xmlElement.ChildNodes)
      {
        if (childNode is XmlElement)
        {
          XmlElement childElement = (XmlElement)childNode;

          if (Issuer.IsValid(childElement))
          {
            issuer = new Issuer(childElement);
          }
          else if (Subject.IsValid(childElement))
          {
            subject = new Subject(childElement);
          }
          else if (Conditions.IsValid(childElement))
          {
            conditions = new Conditions(childElement);
          }
          else if (Advice.IsValid(childElement))
          {
            advice = new Advice(childElement);
          }
          else if (AuthnStatement.IsValid(childElement))
          {
            statements.Add(new AuthnStatement(childElement));
          }
          else if (AuthzDecisionStatement.IsValid(childElement))
          {
            statements.Add(new AuthzDecisionStatement(childElement));
          }
          else if (AttributeStatement.IsValid(childElement))
          {
            statements.Add(new AttributeStatement(childElement));
          }
        }
      }

      // Look for an enveloped signature.
      signature = XmlSignature.GetSignatureElement(xmlElement);
    }

    /// <summary>
    /// Gets or sets the version.
    /// </summary>
    public string Version
    {
      get
      {
        return version;
      }

      set
      {
        version = value;
      }
    }

    /// <summary>
    /// Gets or sets the ID.
    /// </summary>
    public string ID
    {
      get
      {
        return id;
      }

      set
      {
        id = value;
      }
    }

    /// <summary>
    /// Gets or sets the issue instant.
    /// </summary>
    public DateTime IssueInstant
    {
      get
      {
        return issueInstant;
      }

      set
      {
        issueInstant = value;
      }
    }

    /// <summary>
    /// Gets or sets the issuer.
    /// </summary>
    public Issuer Issuer
    {
      get
      {
        return issuer;
      }

      set
      {
        issuer = value;
      }
    }

    /// <summary>
    /// Gets or sets the signature.
    /// </summary>
    public XmlElement Signature
    {
      get
      {
        return signature;
      }

      set
      {
        signature = value;
      }
    }

    /// <summary>
    /// Gets or sets the subject.
    /// </summary>
    public Subject Subject
    {
      get
      {
        return subject;
      }

      set
      {
        subject = value;
      }
    }    

    /// <summary>
    /// Gets or sets the conditions.
    /// </summary>
    public Conditions Conditions
    {
      get
      {
        return conditions;
      }

      set
      {
        conditions = value;
      }
    }

    /// <summary>
    /// Gets or sets the advice.
    /// </summary>
    public Advice Advice
    {
      get
      {
        return advice;
      }

      set
      {
        advice = value;
      }
    }

    /// <summary>
    /// Gets or sets the statements.
    /// </summary>
    public IList<IStatement> Statements
    {
      get
      {
        return statements;
      }

      set
      {
        statements = value;
      }
    }

    /// <summary>
    /// Gets the subject's name ID.
    /// </summary>
    /// <returns>The name ID or null if there is none.</returns>
    public string GetNameID()
    {
      string nameID = null;

      if ((subject != null) && (subject.NameID != null))
      {
        nameID = subject.NameID.NameIdentifier;
      }

      return nameID;
    }

    /// <summary>
    /// Gets the authentication statements contained in the assertion.
    /// </summary>
    /// <returns>The authentication statements.</returns>
    public IList<AuthnStatement> GetAuthenticationStatements()
    {
      IList<AuthnStatement> authenticationStatements = new List<AuthnStatement>();

      if (statements != null)
    {
      foreach (IStatement statement in statements)
      {
          if (statement is AuthnStatement)
          {
            authenticationStatements.Add((AuthnStatement)statement);
          }
        }
      }

      return authenticationStatements;
    }

    /// <summary>
    /// Gets the authorization decision statements contained in the assertion.
    /// </summary>
    /// <returns>The authorization decision statements.</returns>
    public IList<AuthzDecisionStatement> GetAuthorizationDecisionStatements()
    {
      IList<AuthzDecisionStatement> authorizationDecisionStatements = new List<AuthzDecisionStatement>();

      if (statements != null)
    {
      foreach (IStatement statement in statements)
      {
          if (statement is AuthzDecisionStatement)
          {
            authorizationDecisionStatements.Add((AuthzDecisionStatement) statement);
          }
        }
      }

      return authorizationDecisionStatements;
    }

    /// <summary>
    /// Gets the attribute statements contained in the assertion.
    /// </summary>
    /// <returns>The attribute statements.</returns>
    public IList<AttributeStatement> GetAttributeStatements()
    {
      IList<AttributeStatement> attributeStatements = new List<AttributeStatement>();

      if (statements != null)
    {
      foreach (IStatement statement in statements)
      {
          if (statement is AttributeStatement)
          {
            attributeStatements.Add((AttributeStatement)statement);
          }
        }
      }

      return attributeStatements;
    }

    /// <summary>
    /// Gets the attributes.
    /// </summary>
    /// <param name="attributeName">The attribute name.</param>
    /// <returns>The attributes.</returns>
    public IList<SAMLAttribute> GetAttributes(string attributeName)
    {
      IList<SAMLAttribute> attributes = new List<SAMLAttribute>();

      if (statements != null)
      {
        foreach (IStatement statement in statements)
        {
          if (statement is AttributeStatement)
          {
            foreach (SAMLAttribute attribute in ((AttributeStatement)statement).GetUnencryptedAttributes())
            {
              if (attribute.Name == attributeName)
              {
                attributes.Add(attribute);
              }
            }
          }
        }
      }

      return attributes;
    }

    /// <summary>
    /// Gets the attribute value.
    /// </summary>
    /// <param name="attributeName">The attribute name.</param>
    /// <returns>The value or null if the attribute was not found.</returns>
    public string GetAttributeValue(string attributeName)
    {
      if (statements != null)
      {
        foreach (IStatement statement in statements)
        {
          if (statement is AttributeStatement)
          {
            foreach (SAMLAttribute attribute in ((AttributeStatement) statement).GetUnencryptedAttributes())
            {
              if (attribute.Name == attributeName)
              {
                if ((attribute.Values == null) || (attribute.Values.Count == 0))
                {
                  return null;
                }

                return attribute.Values[0].ToString();
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Gets the attributes by friendly name.
    /// </summary>
    /// <param name="friendlyName">The friendly name.</param>
    /// <returns>The attributes.</returns>
    public IList<SAMLAttribute> GetAttributesByFriendlyName(string friendlyName)
    {
      IList<SAMLAttribute> attributes = new List<SAMLAttribute>();

      if (statements != null)
      {
        foreach (IStatement statement in statements)
        {
          if (statement is AttributeStatement)
          {
            foreach (SAMLAttribute attribute in ((AttributeStatement)statement).GetUnencryptedAttributes())
            {
              if (attribute.FriendlyName == friendlyName)
              {
                attributes.Add(attribute);
              }
            }
          }
        }
      }

      return attributes;
    }

    /// <summary>
    /// Gets the attribute value based on the friendly name.
    /// </summary>
    /// <param name="friendlyName">The friendly name.</param>
    /// <returns>The value or null if the attribute was not found.</returns>
    public string GetAttributeValueByFriendlyName(string friendlyName)
    {
      if (statements != null)
      {
        foreach (IStatement statement in statements)
        {
          if (statement is AttributeStatement)
          {
            foreach (SAMLAttribute attribute in ((AttributeStatement)statement).GetUnencryptedAttributes())
            {
              if (attribute.FriendlyName == friendlyName)
              {
                if ((attribute.Values == null) || (attribute.Values.Count == 0))
                {
                  return null;
                }

                return attribute.Values[0].ToString();
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Set the attribute.
    /// </summary>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="attributeValue">The attribute value.</param>
    public void SetAttributeValue(string name, string attributeValue)
    {
      AttributeStatement attributeStatement = new AttributeStatement();
      attributeStatement.Attributes.Add(new SAMLAttribute(name, SAMLConstants.NAME_FORMAT_BASIC, null, attributeValue));
      statements.Add(attributeStatement);
    }

    /// <summary>
    /// Set the attribute.
    /// </summary>
    /// <param name="name">The name of the attribute.</param>
    /// <param name="attributeType">The attribute type.</param>
    /// <param name="attributeValue">The attribute value.</param>
    public void SetAttributeValue(string name, string attributeType, string attributeValue)
    {
      AttributeStatement attributeStatement = new AttributeStatement();
      attributeStatement.Attributes.Add(new SAMLAttribute(name, SAMLConstants.NAME_FORMAT_BASIC, null, attributeType, attributeValue));
      statements.Add(attributeStatement);
    }

    /// <summary>
    /// Set the attributes.
    /// </summary>
    /// <param name="names">The names of the attributes.</param>
    /// <param name="attributeValues">The attribute values.</param>
    public void SetAttributeValues(string[] names, string[] attributeValues)
    {
      if (names.Length != attributeValues.Length)
      {
        throw new SAMLProtocolException("The number of attributes names and attribute values must be the same.");
      }

      AttributeStatement attributeStatement = new AttributeStatement();

      for (int i = 0; i < names.Length; i++)
      {
        attributeStatement.Attributes.Add(new SAMLAttribute(names[i], SAMLConstants.NAME_FORMAT_BASIC, null, attributeValues[i]));
      }

      statements.Add(attributeStatement);
    }

    /// <summary>
    /// Set the attributes.
    /// </summary>
    /// <param name="names">The names of the attributes.</param>
    /// <param name="attributeTypes">The types of the attributes.</param>
    /// <param name="attributeValues">The attribute values.</param>
    public void SetAttributeValues(string[] names, string[] attributeTypes, string[] attributeValues)
    {
      if ((names.Length != attributeTypes.Length) || (names.Length != attributeValues.Length))
      {
        throw new SAMLProtocolException("The number of attributes names, attribute types and attribute values must be the same.");
      }

      AttributeStatement attributeStatement = new AttributeStatement();

      for (int i = 0; i < names.Length; i++)
      {
        attributeStatement.Attributes.Add(new SAMLAttribute(names[i], SAMLConstants.NAME_FORMAT_BASIC, null, attributeTypes[i], attributeValues[i]));
      }

      statements.Add(attributeStatement);
    }

    /// <summary>
    /// To an assertion XML element.
    /// </summary>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml()
    {
      XmlDocument xmlDocument = Utility.Xml.CreateDocument();
    XmlElement xmlElement = ToXml(xmlDocument);
      xmlDocument.AppendChild(xmlElement);
      return xmlElement;
    }

    /// <summary>
    /// To an assertion XML element.
    /// </summary>
    /// <param name="xmlDocument">The XML document to which the XML element is appended.</param>
    /// <returns>The XML element.</returns>
    public XmlElement ToXml(XmlDocument xmlDocument)
    {
      XmlElement assertion = xmlDocument.CreateElement(SAMLConstants.PREFIX_NAME_SAML,
                                                   SAMLConstants.ELEMENT_NAME_ASSERTION,
                                                   SAMLConstants.NAMESPACE_URI_ASSERTION);

      if (!string.IsNullOrEmpty(version))
      {
        assertion.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_VERSION, version);
      }

      if (!string.IsNullOrEmpty(id))
      {
        assertion.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_ID, id);
      }

      if (issueInstant != DateTime.MinValue)
      {
        assertion.SetAttribute(SAMLConstants.ATTRIBUTE_NAME_ISSUE_INSTANT, SAML.ToDateTimeString(issueInstant));
      }

      // Element order specified in the schema.
      if (issuer != null)
      {
        assertion.AppendChild(issuer.ToXml(xmlDocument));
      }

      if (signature != null)
      {
        assertion.AppendChild(xmlDocument.ImportNode(signature, true));
      }

      if (subject != null)
      {
        assertion.AppendChild(subject.ToXml(xmlDocument));
      }

      if (conditions != null)
      {
        assertion.AppendChild(conditions.ToXml(xmlDocument));
      }

      if (advice != null)
      {
        assertion.AppendChild(advice.ToXml(xmlDocument));
      }

      // The schema specifies an unbounded element sequence.
      foreach (IStatement statement in statements)
      {
        if (statement is AuthnStatement)
        {
          assertion.AppendChild(((AuthnStatement)statement).ToXml(xmlDocument));
        }
        else if (statement is AuthzDecisionStatement)
        {
          assertion.AppendChild(((AuthzDecisionStatement)statement).ToXml(xmlDocument));
        }
        else if (statement is AttributeStatement)
        {
          assertion.AppendChild(((AttributeStatement)statement).ToXml(xmlDocument));
        }
      }

      return assertion;
    }

    /// <summary>
    /// Get the serialized object data.
    /// </summary>
    /// <param name="info">The serialization info.</param>
    /// <param name="context">The context.</param>
    [System.Security.SecurityCritical]
    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      info.AddValue(SAMLConstants.ELEMENT_NAME_ASSERTION, ToString());
    }

    /// <summary>
    /// Gets the assertion's XML string.
    /// </summary>
    /// <returns>The string.</returns>
    public override string ToString()
    {
      return ToXml().OuterXml;
    }
  }
}
