using System;
using System.Collections.Generic;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The AuthorizationDecisionStatement class models the SAML AuthorizationDecisionStatement element.
    /// </summary>
    public class AuthorizationDecisionStatement : SubjectStatement
    {
        /// <summary>
        /// Determine if the XML element contains a valid SAML authorization decision statement.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML authorization decision statement.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("AuthorizationDecisionStatement") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private string resource;
        private Decision decision;
        private IList<Action> actions = new List<Action>();
        private Evidence evidence;

        /// <summary>
        /// Initialize a new instance of the AuthorizationDecisionStatement class.
        /// </summary>
        public AuthorizationDecisionStatement()
        {
        }

        /// <summary>
        /// Initialize a new instance of the AuthorizationDecisionStatement class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an authorization decision statement.</param>
        public AuthorizationDecisionStatement(XmlElement xmlElement) : base(xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not an authorization decision statement.");
            }

            if (xmlElement.HasAttribute("Resource"))
            {
                resource = xmlElement.GetAttribute("Resource").Trim();
            }

            try
            {
                decision = (Decision)Enum.Parse(typeof(Decision), xmlElement.GetAttribute("Decision").Trim());
            }
            catch (Exception exception)
            {
                throw new SAMLSerializationException("Failed to convert the decision.", exception);
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (Action.IsValid(childXmlElement))
                    {
                        actions.Add(new Action(childXmlElement));
                    }
                    else if (Evidence.IsValid(childXmlElement))
                    {
                        evidence = new Evidence(childXmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the resource.
        /// </summary>
        public string Resource
        {
            get {return resource;}
            set {resource = value;}
        }

        /// <summary>
        /// Get or set the decision.
        /// </summary>
        public Decision Decision
        {
            get {return decision;}
            set {decision = value;}
        }

        /// <summary>
        /// Get or set the actions.
        /// </summary>
        public IList<Action> Actions
        {
            get {return actions;}
            set {actions = value;}
        }

        /// <summary>
        /// Get or set the evidence.
        /// </summary>
        public Evidence Evidence
        {
            get {return evidence;}
            set {evidence = value;}
        }

        /// <summary>
        /// Create an XML SAML authorization decision statement element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML authorization decision statement.</returns>
        public override XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "AuthorizationDecisionStatement", SAML.NamespaceURI);

            xmlElement.SetAttribute("Resource", resource);
            xmlElement.SetAttribute("Decision", decision.ToString());

            XmlElement subjectXmlElement = base.ToXml(xmlDocument);

            if (subjectXmlElement != null)
            {
                xmlElement.AppendChild(subjectXmlElement);
            }

            foreach (Action action in actions)
            {
                xmlElement.AppendChild(action.ToXml(xmlDocument));
            }

            if (evidence != null)
            {
                xmlElement.AppendChild(evidence.ToXml(xmlDocument));
            }

            return xmlElement;
        }
    }
}
