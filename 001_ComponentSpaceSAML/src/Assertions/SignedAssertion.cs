using System.Text;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace ComponentSpace.SAML.Assertions 
{
	/// <summary>
	/// The SignedAssertion class models a SAML assertion containing an XML digital signature.
	/// </summary>
	class SignedAssertion : SignedXml
	{
		/// <summary>
		/// Initialize a new instance of the SignedAssertion class.
		/// </summary>
		public SignedAssertion()
		{
		}

		/// <summary>
		/// Initialize a new instance of the SignedAssertion class.
		/// </summary>
		/// <param name="xmlDocument">An XML document containing the signed assertion(s).</param>
		public SignedAssertion(XmlDocument xmlDocument) : base(xmlDocument)
		{
		}

		/// <summary>
		/// Initialize a new instance of the SignedAssertion class.
		/// </summary>
		/// <param name="xmlElement">An XML element containing a signed assertion.</param>
		public SignedAssertion(XmlElement xmlElement) : base(xmlElement)
		{
		}

		/// <summary>
		/// Get the assertion identified by the specified assertion ID.
		/// </summary>
		/// <remarks>
		/// Overridden to find the assertion containing the specified ID.
		/// </remarks>
		/// <param name="document">The XML document containing the assertion.</param>
		/// <param name="idValue">The assertion ID.</param>
		/// <returns>The assertion element.</returns>
        public override XmlElement GetIdElement(XmlDocument document, string idValue)
        {
            // Check if document exists.
            if (document == null)
            {
                return null;
            }

            // An assertion ID never contains a quote, which would break out of the XPath literal.
            if (idValue != null && idValue.IndexOf('\'') >= 0)
            {
                return null;
            }

            StringBuilder xpath = new StringBuilder();

            xpath.AppendFormat(
                "//*[" +
                "local-name(.) = '{0}' and " +      // the element name
                "namespace-uri(.) = '{1}' and " +	// the namespace uri
                "@{2}='{3}']",  					// the assertion ID attribute
                "Assertion",                       	// A SAML assertion
                SAML.NamespaceURI,      			// the SAML namespace
                "AssertionID",                     	// the ID attribute
                idValue);                           // the assertion ID

            string xp = xpath.ToString();
            XmlNodeList xmlNodeList = document.SelectNodes(xp);

            if (xmlNodeList == null || xmlNodeList.Count == 0)
            {
                Diagnostics.Trace(string.Format("No XML element was found with an assertion ID of {0} in the document {1}", idValue, document.OuterXml));
                return null;
            }

            if (xmlNodeList.Count > 1)
            {
                Diagnostics.Trace(string.Format("Multiple XML elements were found with an assertion ID of {0} in the document {1}", idValue, document.OuterXml)); 
                return null;
            }

            XmlElement xmlElement = (XmlElement)xmlNodeList[0];

            // Make sure the element is the parent.
            if (xmlElement.ParentNode != document)
            {
                Diagnostics.Trace(string.Format("The XML element with an assertion ID of {0} is not the parent element in the document {1}", idValue, document.OuterXml));
                return null;
            } 
            
            return xmlElement;
        }
	}
}
