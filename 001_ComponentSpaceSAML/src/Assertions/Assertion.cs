using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML.Assertions
{
    /// <summary>
    /// The Assertion class models the SAML Assertion element.
    /// </summary>
	public class Assertion
	{
        internal static void Validate(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not a SAML v1.1 assertion.");
            }
        }

        /// <summary>
        /// Determine if the XML element contains a valid SAML assertion.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML assertion.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Assertion") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }

        private const string samlAssertionXPath =
            "descendant-or-self::*[" +
            "local-name(.) = 'Assertion' and " +         // Element name of SAML assertion
            "namespace-uri(.) = '" + SAML.NamespaceURI + "']";  // Namespace of the SAML assertion

        /// <summary>
        /// Find all assertions in the XML element.
        /// </summary>
        /// <param name="xmlElement">The XMLelement.</param>
        /// <returns>A list of assertions contained in the XML element.</returns>
        public static IList<XmlElement> Find(XmlElement xmlElement)
        {
            IList<XmlElement> assertions = new List<XmlElement>();

            foreach (XmlElement assertion in xmlElement.SelectNodes(samlAssertionXPath))
            {
                if (AssertionSignature.IsSigned(assertion))
                {
                    assertions.Add(XmlSignature.PrepareForSignatureVerification(assertion));
                }
                else
                {
                    assertions.Add(assertion);
                }
            }

            return assertions;
        }

		private int majorVersion;
		private int minorVersion;
		private string assertionID;
        private string issuer;
        private DateTime issueInstant;
        private Conditions conditions;
		private Advice advice;
		private IList<IStatement> statements = new List<IStatement>();
        private XmlElement xmlSignature;
		
        /// <summary>
        /// Initialize a new instance of the Assertion class.
        /// </summary>
		public Assertion()
		{
            License.CheckLicense();

            majorVersion = 1;
            minorVersion = 1;
            assertionID = SAML.CreateID();
            issueInstant = DateTime.UtcNow;
        }

        /// <summary>
        /// Initialize a new instance of the Assertion class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an assertion.</param>
        public Assertion(XmlElement xmlElement)
        {
            License.CheckLicense();
            Validate(xmlElement);

            try
            {
                if (xmlElement.HasAttribute("MajorVersion"))
                {
                    majorVersion = Convert.ToInt32(xmlElement.GetAttribute("MajorVersion").Trim());
                }

                if (xmlElement.HasAttribute("MinorVersion"))
                {
                    minorVersion = Convert.ToInt32(xmlElement.GetAttribute("MinorVersion").Trim());
                }
            }
            catch (Exception exception)
            {
                throw new SAMLSerializationException("Failed to convert version number to an integer.", exception);
            }

            if (xmlElement.HasAttribute("AssertionID"))
            {
                assertionID = xmlElement.GetAttribute("AssertionID").Trim();
            }

            if (xmlElement.HasAttribute("Issuer"))
            {
                issuer = xmlElement.GetAttribute("Issuer").Trim();
            }

            if (xmlElement.HasAttribute("IssueInstant"))
            {
                issueInstant = SAML.ToDateTime(xmlElement.GetAttribute("IssueInstant").Trim());
            }

            // Read the child elements.
            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (Assertions.Conditions.IsValid(childXmlElement))
                    {
                        conditions = new Conditions(childXmlElement);
                    }
                    else if (Advice.IsValid(childXmlElement))
                    {
                        advice = new Advice(childXmlElement);
                    }
                    else if (AuthenticationStatement.IsValid(childXmlElement))
                    {
                        statements.Add(new AuthenticationStatement(childXmlElement));
                    }
                    else if (AttributeStatement.IsValid(childXmlElement))
                    {
                        statements.Add(new AttributeStatement(childXmlElement));
                    }
                    else if (AuthorizationDecisionStatement.IsValid(childXmlElement))
                    {
                        statements.Add(new AuthorizationDecisionStatement(childXmlElement));
                    }
                }
            }

            xmlSignature = XmlSignature.GetSignatureElement(xmlElement);
        }

        /// <summary>
        /// Get or set the major version.
        /// </summary>
        public int MajorVersion
        {
            get {return majorVersion;}
            set {majorVersion = value;}
        }

        /// <summary>
        /// Get or set the minor version.
        /// </summary>
        public int MinorVersion
        {
            get {return minorVersion;}
            set {minorVersion = value;}
        }

        /// <summary>
        /// Get or set the assertion ID.
        /// </summary>
        public string AssertionID
        {
            get {return assertionID;}
            set {assertionID = value;}
        }

        /// <summary>
        /// Get or set the assertion issuer.
        /// </summary>
        public string Issuer
        {
            get {return issuer;}
            set {issuer = value;}
        }

        /// <summary>
        /// Get or set the issue instant.
        /// </summary>
        public DateTime IssueInstant
        {
            get {return issueInstant;}
            set {issueInstant = value;}
        }

        /// <summary>
        /// Get or set the conditions.
        /// </summary>
        public Conditions Conditions
        {
            get {return conditions;}
            set {conditions = value;}
        }

        /// <summary>
        /// Get or set the advice.
        /// </summary>
        public Advice Advice
        {
            get {return advice;}
            set {advice = value;}
        }

        /// <summary>
        /// Get or set the statements.
        /// </summary>
        public IList<IStatement> Statements
        {
            get {return statements;}
            set {statements = value;}
        }

        /// <summary>
        /// Get or set the signature.
        /// </summary>
        public XmlElement Signature
        {
            get {return xmlSignature;}
            set {xmlSignature = value;}
        }

        /// <summary>
        /// Get the assertion's authentication statements, if any.
        /// </summary>
        /// <returns>A list of AuthenticationStatement objects.</returns>
        public IList<AuthenticationStatement> GetAuthenticationStatements()
        {
            IList<AuthenticationStatement> authenticationStatements = new List<AuthenticationStatement>();

            if (statements != null)
            {
                foreach (IStatement statement in statements)
                {
                    if (statement is AuthenticationStatement)
                    {
                        authenticationStatements.Add((AuthenticationStatement)statement);
                    }
                }
            }

            return authenticationStatements;
        }

        /// <summary>
        /// Get the assertion's attribute statements, if any.
        /// </summary>
        /// <returns>A list of AttributeStatement objects.</returns>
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
        /// Get the assertion's authorization decision statements, if any.
        /// </summary>
        /// <returns>A list of AuthorizationDecisionStatement objects.</returns>
        public IList<AuthorizationDecisionStatement> GetAuthorizationDecisionStatements()
        {
            IList<AuthorizationDecisionStatement> authorizationDecisionStatements = new List<AuthorizationDecisionStatement>();

            if (statements != null)
            {
                foreach (IStatement statement in statements)
                {
                    if (statement is AuthorizationDecisionStatement)
                    {
                        authorizationDecisionStatements.Add((AuthorizationDecisionStatement)statement);
                    }
                }
            }

            return authorizationDecisionStatements;
        }

        /// <summary>
        /// Create a new XML document containing an XML SAML assertion element.
        /// </summary>
        /// <returns>An XML element containing a SAML assertion.</returns>
        public XmlElement ToXml()
        {
            XmlDocument xmlDocument = Xml.CreateDocument();
            XmlElement xmlElement = ToXml(xmlDocument);
            xmlDocument.AppendChild(xmlElement);
            return xmlElement;
        }

        /// <summary>
        /// Create an XML SAML assertion element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML assertion.</returns>
		public XmlElement ToXml(XmlDocument xmlDocument)
		{
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Assertion", SAML.NamespaceURI);

            xmlElement.SetAttribute("MajorVersion", majorVersion.ToString());
            xmlElement.SetAttribute("MinorVersion", minorVersion.ToString());
            xmlElement.SetAttribute("AssertionID", assertionID);
            xmlElement.SetAttribute("Issuer", issuer);
            xmlElement.SetAttribute("IssueInstant", SAML.ToDateTimeString(issueInstant));

            if (conditions != null)
            {
                xmlElement.AppendChild(conditions.ToXml(xmlDocument));
            }

            if (advice != null)
            {
                xmlElement.AppendChild(advice.ToXml(xmlDocument));
            }

            foreach (IStatement statement in statements)
            {
                if (statement is AuthenticationStatement)
                {
                    xmlElement.AppendChild(((AuthenticationStatement)statement).ToXml(xmlDocument));
                }
                else if (statement is AttributeStatement)
                {
                    xmlElement.AppendChild(((AttributeStatement)statement).ToXml(xmlDocument));
                }
                else if (statement is AuthorizationDecisionStatement)
                {
                    xmlElement.AppendChild(((AuthorizationDecisionStatement)statement).ToXml(xmlDocument));
                }
            }

            if (xmlSignature != null)
            {
                xmlElement.AppendChild(xmlDocument.ImportNode(xmlSignature, true));
            }

			return xmlElement;
		}
	}
}
