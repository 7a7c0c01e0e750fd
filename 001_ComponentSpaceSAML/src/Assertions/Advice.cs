using System;
using System.Collections;
using System.Xml;

namespace ComponentSpace.SAML.Assertions 
{
    /// <summary>
    /// The Advice class models the SAML Advice element.
    /// </summary>
	public class Advice
	{
        /// <summary>
        /// Determine if the XML element contains a valid SAML advice.
        /// </summary>
        /// <param name="xmlElement">The XML element.</param>
        /// <returns>true if the XML element contains a valid SAML advice.</returns>
        public static bool IsValid(XmlElement xmlElement)
        {
            return xmlElement.LocalName.Equals("Advice") && xmlElement.NamespaceURI.Equals(SAML.NamespaceURI);
        }
		private IList advice = new ArrayList();

        /// <summary>
        /// Initialize a new instance of the Advice class.
        /// </summary>
		public Advice()
		{
		}

        /// <summary>
        /// Initialize a new instance of the Advice class.
        /// </summary>
        /// <param name="xmlElement">An XML element containing an advice.</param>
        public Advice(XmlElement xmlElement)
        {
            if (!IsValid(xmlElement))
            {
                throw new SAMLSerializationException("The XML is not advice."); 
            }

            foreach (XmlNode childNode in xmlElement.ChildNodes)
            {
                if (childNode is XmlElement)
                {
                    XmlElement childXmlElement = (XmlElement)childNode;

                    if (AssertionIDReference.IsValid(childXmlElement))
                    {
                        advice.Add(new AssertionIDReference(childXmlElement));
                    }
                    else if (Assertion.IsValid(childXmlElement))
                    {
                        advice.Add(new Assertion(childXmlElement));
                    }
                    else
                    {
                        advice.Add(childXmlElement);
                    }
                }
            }
        }

        /// <summary>
        /// Get or set the advice list.
        /// </summary>
        /// <remarks>
        /// The advice list can contain AssertionIDReference instances and Assertion instances, or other advice that can be represented as a weakly typed XML element.
        /// </remarks>
        public IList AdviceList
        {
            get {return advice;}
            set {advice = value;}
        }

        /// <summary>
        /// Create an XML SAML advice element.
        /// </summary>
        /// <param name="xmlDocument">The owner XML document.</param>
        /// <returns>An XML element containing a SAML advice.</returns>
        public XmlElement ToXml(XmlDocument xmlDocument)
        {
            XmlElement xmlElement = xmlDocument.CreateElement(SAML.NamespaceQualifier, "Advice", SAML.NamespaceURI);

            foreach (object o in advice)
            {
                if (o is AssertionIDReference)
                {
                    xmlElement.AppendChild(((AssertionIDReference)o).ToXml(xmlDocument));
                }
                else if (o is Assertion)
                {
                    xmlElement.AppendChild(((Assertion)o).ToXml(xmlDocument));
                }
                else if (o is XmlElement)
                {
                    xmlElement.AppendChild(xmlDocument.ImportNode((XmlElement)o, true));
                }
            }

            return xmlElement;
        }
    }
}
